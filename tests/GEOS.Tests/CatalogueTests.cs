/*
 * Catalogue tests log a phone session in, open PCM and walk its catalogues with screen commands,
 * checking the screen text each step returns. The chosen plant persists across visits to PCM, and
 * settings changed from the Settings page (currency and language) alter what the catalogues list
 * or refuse. Downloaded documents are read back from the session's documents folder. Scans, items
 * without prices or names in the chosen language, and items whose data cannot be read are each
 * shown to end on a defined screen.
 */
using System.IO;
using System.Text;
using Xamarin.Essentials;
using Xunit;

namespace GEOS.Tests
{
    // PCM (catalogues): the pricing plant, articles, modules, structures and components.
    public class CatalogueTests
    {
        /// <summary>
        /// Logs in with the default credentials and picks PCM. The caller disposes the returned
        /// session.
        /// </summary>
        static PhoneSession OpenPcm()
        {
            var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick PCM");
            return phone;
        }

        /// <summary>
        /// Latin1 maps each byte to one character, so the PDF bytes can be searched as text
        /// whatever they contain.
        /// </summary>
        static string Document(PhoneSession phone, string name) =>
            File.ReadAllText(Path.Combine(phone.Home, "documents", name), Encoding.Latin1);

        [Fact]
        public void ChosenPlantIsKeptAndPricesTheArticles()
        {
            using var phone = OpenPcm();
            // EAES is the plant chosen at first.
            Assert.Contains("[combo] EAES", phone.Screen);
            // After EAES is changed to EAMX, leaving PCM and coming back still shows EAMX.
            Assert.Contains("[combo] EAMX", phone.Do("select EAES EAMX", "back", "pick PCM"));

            phone.Do("tap Articles Catalogue", "type Reference ART-1001", "tap ic_searchblue");
            // The article's seller is the plant chosen above.
            Assert.Contains("Seller: EAMX", phone.Do("pick ART-1001"));
            // The plant's own special price shows beside the regional one.
            var screen = phone.Do("tap ic_menuCCM", "pick Special");
            Assert.Contains("Plant | EAMX", screen);
            // Two prices are listed for the article.
            Assert.Contains("99€", screen);
            Assert.Contains("110€", screen);
        }

        // A saved plant that is no longer among the catalogue's plants is not chosen; the user
        // picks another.
        [Fact]
        public void ASavedPlantNoLongerInTheCatalogueLeavesThePlantToChoose()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The preference is set after login and before PCM opens, so PCM reads it when it
            // opens.
            Preferences.Set("PreferedPlant_PCM", "EAFR");
            var screen = phone.Do("pick PCM");
            // An empty combo means no plant was chosen.
            Assert.Contains("[combo] \n", screen);
            Assert.DoesNotContain("[loading]", screen);
            // The plant combo can still be set by hand.
            Assert.Contains("[combo] EAMX", phone.Do("select Plant EAMX"));
        }

        [Fact]
        public void FindArticlesByCategoryAndSeeDetailsAndDocuments()
        {
            using var phone = OpenPcm();
            // ic_list_header opens the category tree, where Internal use is not offered.
            var screen = phone.Do("tap Articles Catalogue", "tap ic_list_header");
            Assert.Contains("- Electrical test", screen);
            Assert.DoesNotContain("Internal use", screen);

            screen = phone.Do("tap Electrical test", "tap Test modules");
            // The screen shows the path of categories down to the chosen one.
            Assert.Contains("Electrical test | Test modules | Clip modules | Pneumatic modules | Probes", screen);
            screen = phone.Do("tap Clip modules");
            // Row layout is reference | name | price.
            Assert.Contains("- ART-1001 | Clip module 2 ways | 120.50€", screen);
            Assert.Contains("Count: 1", screen);

            screen = phone.Do("pick ART-1001");
            Assert.Contains("Sale price: 120.50€", screen);
            Assert.Contains("Family: Clip modules", screen);
            Assert.Contains("[web] Clip module 2 ways", screen);
            // The datasheet is downloaded after the prompt is answered Yes.
            phone.Do("tap ic_menuCCM", "pick Attachments", "pick Datasheet", "answer Yes");
            Assert.Contains("(Article: ART-1001 Clip module 2 ways)", Document(phone, "ART-1001 datasheet.pdf"));
        }

        [Fact]
        public void ReferenceSearchHidesDraftsMarksDiscontinuedAndLeadsToReplacement()
        {
            using var phone = OpenPcm();
            var screen = phone.Do("tap Articles Catalogue", "type Reference ART-10", "tap ic_searchblue");
            Assert.Contains("- Discontinued | ART-1002 | Pneumatic module 4 ways | 300€", screen);
            // Three articles match the ART-10 prefix; ART-1004 also matches but is not listed.
            Assert.Contains("Count: 3", screen);
            Assert.DoesNotContain("ART-1004", screen);

            // The discontinued article offers a replacement, and tapping ART-1001 opens that
            // article.
            Assert.Contains("Replacement", phone.Do("pick ART-1002"));
            Assert.Contains("Sale price: 120.50€", phone.Do("tap ART-1001"));

            // A scanned code searches at once; an article without prices shows none.
            Assert.Contains("- ART-2001 | Crimp tool | -", phone.Do("back", "back", "tap Reference", "scan ART-2001"));
            // A reference with no match gives an alert.
            Assert.Contains("[alert] ", phone.Do("type Reference XYZ", "tap ic_searchblue"));
            phone.Do("answer Ok");
        }

        [Fact]
        public void PlantWithoutTheCurrencyGivesNoModulePrices()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The currency is changed in Settings, then the app returns to the first page and
            // opens PCM.
            phone.Do("tap Settings", "select Currency MAD", "tap Save", "answer Ok", "go //FirstPage", "pick PCM");
            Assert.Contains("[alert] Error: Currency not supported by the selected plant", phone.Do("tap Module catalogue"));
            // Dismissing the error leaves the user on the PCM page.
            Assert.Contains("== PCMpage", phone.Do("answer Ok"));
        }

        [Fact]
        public void BrowseModulesAndStructuresWithPricesLinksAndDocuments()
        {
            using var phone = OpenPcm();
            var screen = phone.Do("tap Module catalogue");
            Assert.Contains("- Clip 2 ways | Clip module for 2-way housings | 850€", screen);
            // Prices use a thousands separator: 1,200€.
            Assert.Contains("- Pneumatic 4 ways | Pneumatic module with lock detection | 1,200€", screen);
            // Modules of other types and structures are not in this list.
            Assert.DoesNotContain("Clip 4 ways", screen);
            Assert.DoesNotContain("Bench frame", screen);
            // Pneumatic module narrows the list to that type; All then clears it before the search
            // bar filters by clip.
            Assert.DoesNotContain("Clip 2 ways", phone.Do("tap Pneumatic module"));
            Assert.DoesNotContain("Pneumatic 4 ways", phone.Do("tap All", "type searchBar clip"));

            screen = phone.Do("pick Clip 2 ways");
            Assert.Contains("== ModulesDrawerManager: MOD-CL-02", screen);
            // The drawer lists the module's detections with their count.
            Assert.Contains("- Detections (2)", screen);
            Assert.Contains("- Product page", phone.Do("tap ic_menuCCM", "pick Links"));
            phone.Do("tap ic_menuCCM", "pick Attachments", "pick manual", "answer Yes");
            Assert.Contains("(User manual)", Document(phone, "MOD-CL-02 manual.pdf"));

            screen = phone.Do("back", "back", "tap Structures Catalogue");
            Assert.Contains("- Bench frame A1 | Aluminium frame for 12 modules | 4,300€", screen);
            // A structure without a price shows -.
            Assert.Contains("- Bench frame B2 | Steel frame for 24 modules | -", screen);
            Assert.DoesNotContain("Clip 2 ways", screen);
            // A structure opens in the same drawer as modules.
            Assert.Contains("== ModulesDrawerManager: STR-A1", phone.Do("pick Bench frame A1"));
        }

        [Fact]
        public void BrowseComponentsByGroupWithPricesAndDocuments()
        {
            using var phone = OpenPcm();
            var screen = phone.Do("tap Components Catalogue");
            Assert.Contains("- Colour sensor | DET-CO | 130€", screen);
            Assert.Contains("- Lock detector | DET-LK | -", screen);
            // Some components are left out of the list.
            Assert.DoesNotContain("Sensor calibration", screen);
            Assert.DoesNotContain("Vision camera", screen);
            // Mechanical narrows the list to that group, and All restores it.
            Assert.DoesNotContain("Presence sensor", phone.Do("tap Mechanical"));

            screen = phone.Do("tap All", "pick Presence sensor");
            Assert.Contains("== ComponentDrawerManager: DET-PR", screen);
            Assert.Contains("Sale price: 45€", screen);
            Assert.Contains("Family: Sensors", screen);
            phone.Do("tap ic_menuCCM", "pick Attachments", "pick Datasheet", "answer Yes");
            Assert.Contains("(DET-PR Presence sensor)", Document(phone, "DET-PR datasheet.pdf"));
        }

        // Components are searched by the name they show; a scanned TSM module opens on its
        // catalogue module.
        [Fact]
        public void ComponentsAreSearchedByNameAndAScannedModuleOpensInTheCatalogue()
        {
            using var phone = OpenPcm();
            // The search bar matches the shown name, so only the sensors remain.
            var screen = phone.Do("tap Components Catalogue", "type searchBar sensor");
            Assert.Contains("Presence sensor", screen);
            Assert.DoesNotContain("Lock detector", screen);

            // A code scanned from the TSM page leads, through the tested item's module, into PCM
            // and opens that module.
            screen = phone.Do("go //FirstPage", "pick TSM", "tap ic_QRCode.png", "scan https://ecos.teltarex.com?plant=GSZ&sn=SN26-00417",
                "tap Clip test table - Electrical test", "tap PCM", "tap Ok");
            Assert.Contains("== ModulesDrawerManager: MOD-CL-02", screen);
        }

        // Items without names in the chosen language show another of their names.
        [Fact]
        public void ItemsWithoutFrenchNamesAreListedInFrench()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("tap Settings", "select Language French", "tap Save", "answer Ok", "go //FirstPage", "pick PCM");
            var screen = phone.Do("tap Components Catalogue");
            // A component without a French name shows its other name.
            Assert.Contains("- Clamp spring | DET-CS | -", screen);
            Assert.Contains("- Goupille de guidage | DET-GP | -", screen);
            // The module and its description show in French, and the price is unchanged.
            Assert.Contains("- Clip 2 voies | Module clip pour boîtiers 2 voies | 850€", phone.Do("back", "tap Module catalogue"));
            screen = phone.Do("back", "tap Structures Catalogue");
            // A structure without a French name keeps its other name.
            Assert.Contains("- Bench frame C3 | Compact frame for 6 modules | -", screen);
            Assert.Contains("- Châssis de banc A1 | Châssis aluminium pour 12 modules | 4,300€", screen);
        }

        // A component or module whose data the drawer cannot read (a link ending in a slash)
        // goes back to its catalogue.
        [Fact]
        public void AComponentOrModuleThatCannotBeReadGoesBackToTheCatalogue()
        {
            using var phone = OpenPcm();
            // Guide pin's data cannot be read, so opening it shows an error.
            Assert.Contains("[alert] Error:", phone.Do("tap Components Catalogue", "pick Guide pin"));
            var screen = phone.Do("answer Ok");
            // After the alert the app is back on the components list, with no loading indicator
            // left.
            Assert.Contains("== ComponentsCataloguePage", screen);
            Assert.DoesNotContain("[loading]", screen);

            // A module that cannot be read leads back to the modules list in the same way.
            screen = phone.Do("back", "tap Module catalogue", "pick Clip 6 ways");
            Assert.Contains("== ModulesCataloguePage", screen);
            Assert.DoesNotContain("[loading]", screen);
        }
    }
}

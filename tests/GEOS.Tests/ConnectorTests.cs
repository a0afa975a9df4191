using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace GEOS.Tests
{
    // SCM (connectors): the catalogue, a connector's details, stock, documents and pictures.
    public class ConnectorTests
    {
        static PhoneSession OpenCatalogue()
        {
            var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick SCM", "tap Catalogue");
            return phone;
        }

        [Fact]
        public void FindConnectorsByReferenceAndSeeDetailsAndStock()
        {
            using var phone = OpenCatalogue();
            var screen = phone.Do("type Reference CN-1", "tap ic_searchblue");
            Assert.Contains("CN-1001 | Housings | Rectangular | 4 | Black | Female", screen);
            Assert.Contains("Count: 4", screen);
            Assert.DoesNotContain("CN-2001", screen);

            screen = phone.Do("pick CN-1001");
            Assert.Contains("== DrawerManager: CN-1001", screen);
            Assert.Contains("Color: Black", screen);
            Assert.Contains("Gender: Female", screen);
            Assert.Contains("Remarks: Keyed housing for 2.8 mm terminals", screen);

            // The samples of one plant are added up.
            screen = phone.Do("tap ic_menuCCM", "pick Stock");
            Assert.Contains("- EAES | 15", screen);
            Assert.Contains("- EAMX | 0", screen);
        }

        [Fact]
        public void OpenDocumentDownloadVisualAidsAndSavePicture()
        {
            using var phone = OpenCatalogue();
            phone.Do("type Reference CN-1001", "tap ic_searchblue", "pick CN-1001", "tap ic_menuCCM", "pick Attachments");

            Assert.Contains("[confirm] Open Connector document: CN-1001 datasheet ?", phone.Do("pick Datasheet"));
            phone.Do("answer Yes");
            var pdf = File.ReadAllText(Path.Combine(phone.Home, "documents", "CN-1001 datasheet"), Encoding.Latin1);
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("(Owner: Amphora Connect)", pdf);

            phone.Do("pick WINTESTEM");
            Assert.Contains("[alert] Success", phone.Do("answer Yes"));
            using (var zip = ZipFile.OpenRead(Path.Combine(phone.Home, "Download", "CN-1001.zip")))
                Assert.Equal(new[] { "cn1001_wt.png" }, zip.Entries.Select(e => e.Name));

            phone.Do("answer Ok", "tap ic_menuCCM", "pick Properties", "pick cn1001_back", "tap downloadIcon");
            Assert.Contains("[alert] Success", phone.Do("answer Yes"));
            var picture = Directory.GetFiles(Path.Combine(phone.Home, "Pictures"), "Ref_CN-1001_*.png").Single();
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(picture).Take(4));
            Assert.DoesNotContain("== popup", phone.Do("answer Ok", "back"));
        }

        [Fact]
        public void FiltersAreSearchedTogetherUntilTheirBalloonIsRemoved()
        {
            using var phone = OpenCatalogue();
            Assert.Contains("[alert] Alert:", phone.Do("tap ic_searchblue"));

            phone.Do("answer Ok", "tap ic_filterWhite", "select Family Housings", "select Subfamily Circular", "select Gender Male");
            var screen = phone.Do("tap Apply filter", "tap ic_searchblue");
            Assert.Contains("CN-2002 | Housings | Circular | 2 | Multicolor | Male", screen);
            Assert.Contains("Count: 1", screen);

            // Removing the family drops its subfamily too; the gender stays.
            screen = phone.Do("tap ic_closeWhite", "tap ic_searchblue");
            Assert.Contains("CN-1002 | Housings | Rectangular | 4 | Grey | Male", screen);
            Assert.DoesNotContain("Female", screen);
        }

        [Fact]
        public void ResultsComePageByPageWhileFullPagesArrive()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("tap Settings", "type Expenses 2", "tap Save", "answer Ok", "go //FirstPage", "pick SCM", "tap Catalogue");
            Assert.Contains("Count: 2+", phone.Do("type Reference CN-1", "tap ic_searchblue"));
            var screen = phone.Do("scroll");
            Assert.Contains("CN-1004", screen);
            Assert.Contains("Count: 4+", screen);
            // The next page is empty: no more pages.
            screen = phone.Do("scroll");
            Assert.Contains("Count: 4\n", screen);
        }

        [Fact]
        public void ScannedCodeSearchesAndLinkedConnectorsOpen()
        {
            using var phone = OpenCatalogue();
            var screen = phone.Do("tap Reference", "scan CN-2001");
            Assert.Contains("Canceled | Reference | Family | Subfamily | Cavities | Color | Gender | CN-2001", screen);
            Assert.Contains("Canceled", phone.Do("pick CN-2001"));

            phone.Do("back", "type Reference CN-1001", "tap ic_searchblue", "pick CN-1001");
            screen = phone.Do("tap CN-1002");
            Assert.Contains("== DrawerManager: CN-1002", screen);
            Assert.Contains("Remarks: Mates with CN-1001", screen);
            screen = phone.Do("back", "tap ic_menuCCM", "pick Links", "pick CN-1002");
            Assert.Contains("== DrawerManager: CN-1002", screen);
        }

        // The connector of a scanned TSM module is in the catalogue.
        [Fact]
        public void AScannedModulesConnectorOpensWithScm()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick TSM", "tap ic_QRCode.png", "scan https://ecos.teltarex.com?plant=GSZ&sn=SN26-00417", "tap CON-12F-BK", "tap SCM", "tap Ok");
            Assert.Contains("== DrawerManager: CON-12F-BK", screen);
            Assert.Contains("Cavities: 12", screen);
        }

        // A family without French names keeps the name the search gives, in the list, in the
        // partner and in the links.
        [Fact]
        public void ConnectorsOfAFamilyWithoutFrenchNamesOpenInFrench()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("tap Settings", "select Language French", "tap Save", "answer Ok", "go //FirstPage", "pick SCM", "tap Catalogue");
            Assert.Contains("CN-4001 | Seals | 2 | Noir | Femelle", phone.Do("type Reference CN-400", "tap ic_searchblue"));

            var screen = phone.Do("pick CN-4001", "tap CN-4002");
            Assert.Contains("== DrawerManager: CN-4002", screen);
            Assert.Contains("Family: Seals", screen);
            screen = phone.Do("tap ic_menuCCM", "pick Links", "pick CN-4001");
            Assert.Contains("== DrawerManager: CN-4001", screen);
            Assert.Contains("Family: Seals", screen);
        }
    }
}

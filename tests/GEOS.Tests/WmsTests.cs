/*
 * End-to-end tests of the app's warehouse module, each driving a fresh PhoneSession (its own
 * in-process server with seed data and an empty phone folder) through text commands and checking
 * the rendered screen. They cover finding articles by category, typed or scanned reference, boxes
 * grouped open and closed, box filters, article links, offline loading, adding a gallery photo to
 * a box and keeping the chosen warehouse. Some checks go around the screen: Preferences is set
 * directly before log-in, and the server's own box list is read to confirm an upload.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace GEOS.Tests
{
    // WMS: warehouse articles and their stock, packing boxes and their photos.
    public class WmsTests
    {
        [Fact]
        public void ArticlesAreFoundByCategoryAndByScannedReferenceWithTheirStock()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The category path is Terminals then Crimp terminals, so only articles of that
            // subcategory are listed; the housing articles must not appear.
            phone.Do("pick WMS", "tap Articles", "tap ic_list_header", "tap Terminals");
            var screen = phone.Do("tap Crimp terminals");
            Assert.Contains("TRM-0640-CR | Crimp terminal 0.64 mm | 18500", screen);
            Assert.Contains("Discontinued | TRM-0640-OLD", screen);
            Assert.DoesNotContain("HSG", screen);

            // The article page shows its minimum and current stock; the Locations list then gives
            // one location's share, 6500 of the 18500.
            screen = phone.Do("pick TRM-0640-CR");
            Assert.Contains("== WMS_ArticlesDrawerPage: TRM-0640-CR", screen);
            Assert.Contains("Min: 5000", screen);
            Assert.Contains("Current: 18500", screen);
            screen = phone.Do("tap ic_menuCCM", "tap Locations");
            Assert.Contains("A-01-04 | 6500", screen);

            screen = phone.Do("back", "type Reference box", "tap ic_searchblue");
            Assert.Contains("BOX-CARD-60 | Cardboard box 60x40x40 | 140", screen);
            // A scanned partial reference such as HSG lists every article it matches: three here,
            // as the count shows.
            screen = phone.Do("tap Reference", "scan HSG");
            Assert.Contains("HSG-2W-SL | Sealed housing 2 ways | 2400", screen);
            Assert.Contains("Count: 3", screen);

            // A scanned reference matching no article raises an alert instead of an empty list,
            // and answering it must leave no alert on the screen.
            screen = phone.Do("tap Reference", "scan XYZ-404");
            Assert.Contains("[alert] There are no Articles", screen);
            Assert.DoesNotContain("[alert]", phone.Do("answer Ok"));

            // A weight under a kilogram shows in grams, rounded to the nearest (0.2896 kg).
            Assert.Contains("Weight: 290 gr", phone.Do("type Reference TRM-RING-M4", "tap ic_searchblue", "pick TRM-RING-M4"));
        }

        [Fact]
        public void BoxesInProgressAreGroupedOpenAndClosedAndShowTheirInformation()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick WMS", "tap Boxes in progress");
            Assert.Contains("BX25-0001 | Autovia Valladolid | 60 x 40 x 40", screen);
            Assert.DoesNotContain("BX25-0101", screen);
            Assert.Contains("Count: 3", screen);

            // Tapping Closed swaps the open group for the closed one, so BX25-0001 drops out and
            // BX25-0002 appears.
            screen = phone.Do("tap Closed");
            Assert.Contains("BX25-0002", screen);
            Assert.DoesNotContain("BX25-0001", screen);

            screen = phone.Do("pick BX25-0002");
            Assert.Contains("== BoxDrawerManager: Box BX25-0002", screen);
            Assert.Contains("Net /Weight: 82.5 Kg", screen);
        }

        // A warehouse without boxes says so; a filter emptied and applied shows every box again,
        // and a box without size stays under a length filter.
        [Fact]
        public void BoxFiltersAndAWarehouseWithoutBoxes()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The warehouse pair is switched before opening boxes, so the empty message comes from
            // that warehouse's list and not from an error alert.
            var screen = phone.Do("pick WMS", "select EWHQ EWPT", "tap Boxes in progress");
            Assert.Contains("No boxes available", screen);
            Assert.DoesNotContain("[alert]", screen);

            // A minimum of 10 leaves no box in this warehouse; an emptied Min field applied again
            // brings back both of its boxes.
            screen = phone.Do("back", "select EWPT EWRO", "tap Boxes in progress", "tap ic_filterWhite", "type Min 10", "tap Apply filter");
            Assert.Contains("Count: 0", screen);
            screen = phone.Do("tap ic_filterWhite", "type Min ", "tap Apply filter");
            Assert.Contains("BX25-0102", screen);
            Assert.Contains("Count: 2", screen);

            // Min#2 is a second field named Min, and filtering on it must neither alert nor hide
            // BX25-0101.
            screen = phone.Do("tap ic_filterWhite", "type Min#2 50", "tap Apply filter");
            Assert.DoesNotContain("[alert]", screen);
            Assert.Contains("BX25-0101", screen);
        }

        // A link with no description in the user's language is listed without one.
        [Fact]
        public void ArticleLinksAndAnArticleThatCannotBeLoaded()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick WMS", "tap Articles", "type Reference TRM-0640-CR", "tap ic_searchblue", "pick TRM-0640-CR", "tap ic_menuCCM", "tap Links");
            Assert.Contains("HSG-2W-SL | Fits sealed housing 2 ways", screen);
            Assert.Contains("HSG-4W-SL", screen);

            // A second tap before the first one's page opens does not open the link again.
            phone.Driver.Tap("HSG-2W-SL");
            phone.Driver.Tap("HSG-2W-SL");
            // Settle lets the queued work finish; a single back must then land on the article
            // page, which would not happen had two link pages been pushed.
            phone.Driver.Settle();
            Assert.Contains("== WMS_ArticlesDrawerPage: TRM-0640-CR", phone.Do("back"));

            // With no connection, the article page says so and goes back to the list once.
            screen = phone.Offline("back", "pick TRM-0640-CR");
            Assert.Contains("== WMS_ArticlesCatalogue", screen);
            Assert.Contains("Error, bad connection.", screen);
            Assert.DoesNotContain("[alert]", screen);
        }

        // A kept warehouse that is no longer listed leaves the choice to the user.
        [Fact]
        public void KeptWarehouseNoLongerListedIsNotChosen()
        {
            using var phone = new PhoneSession();
            // The preference is written after the session is started and before log-in, so the app
            // finds the kept warehouse when WMS opens.
            Preferences.Set("PreferedWarehouse_WMS", "EWBE");
            phone.LogIn();
            Assert.DoesNotContain("[loading]", phone.Do("pick WMS"));
            Assert.Contains("[alert] Select warehouses", phone.Do("tap Boxes in progress"));
        }

        // The photo goes to the server, which hands it back with the box.
        [Fact]
        public void BoxContentsAreSearchedAndAPhotoFromTheGalleryIsAdded()
        {
            using var phone = new PhoneSession();
            Directory.CreateDirectory(Path.Combine(phone.Home, "media"));
            // The image is placed in the phone's media folder so the gallery command has a file to
            // pick.
            File.WriteAllBytes(Path.Combine(phone.Home, "media", "box.png"), System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAFklEQVR4nGM4URFFEmIY1TCqYfhqAABl3JoQTq7AsgAAAABJRU5ErkJggg=="));
            phone.LogIn();
            phone.Do("pick WMS", "tap Boxes in progress", "pick BX25-0001", "tap ic_menuCCM", "tap Contents");
            var screen = phone.Do("tap OT-25-1001");
            Assert.Contains("1. | TRM-0640-CR | 3000 | 2. | HSG-2W-SL | 150", screen);
            screen = phone.Do("type searchBar hsg");
            Assert.Contains("OT-25-1001 | 1", screen);

            screen = phone.Do("tap ic_menuCCM", "tap Photos", "tap New", "tap ic_action_gallery", "answer Ok", "tap Add");
            Assert.DoesNotContain("There are no photos", screen);
            // The server's own box list is read so the upload is checked independently of what the
            // phone shows.
            var box = SrmTests.Get("Warehouse/Boxes/List?Warehouse=EWHQ")["Boxes"].AsArray().First(b => (int)b["Id"] == 9001);
            Assert.Single(box["Attachments"].AsArray());
            Assert.EndsWith(".png", (string)box["Attachments"][0]["FileName"]);

            screen = phone.Do("back", "pick BX25-0001", "tap ic_menuCCM", "tap Photos");
            // The photo path joins box 9001 with the file name the server stored.
            Assert.Contains("PackingBoxes/18/9001/" + (string)box["Attachments"][0]["FileName"], screen);
        }

        // The chosen warehouse gives the stock and the boxes, and is kept for the next visit.
        [Fact]
        public void ChosenWarehouseGivesItsStockAndBoxesAndIsKept()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            Assert.Contains("[combo] EWHQ", phone.Do("pick WMS"));
            phone.Do("select EWHQ EWRO", "tap Articles", "tap ic_list_header");
            // The same packaging article shows 60 in EWRO against 140 in the default warehouse, so
            // stock follows the chosen warehouse.
            Assert.Contains("BOX-CARD-60 | Cardboard box 60x40x40 | 60", phone.Do("tap Packaging"));
            var screen = phone.Do("back", "tap Boxes in progress");
            Assert.Contains("BX25-0101", screen);
            Assert.DoesNotContain("BX25-0001", screen);
            // Leaving WMS and coming back shows EWRO, proving the choice was kept rather than
            // reset to EWHQ.
            Assert.Contains("[combo] EWRO", phone.Do("back", "back", "pick WMS"));
        }

        // WMS opens only for whitelisted employees.
        [Fact]
        public void WmsTileIsForWhitelistedEmployees()
        {
            using var phone = new PhoneSession();
            phone.LogIn("jmeyer", "Julia2026");
            // A user who is not whitelisted gets the placeholder page instead of the module.
            Assert.Contains("== UnfunctionalPage: WMS", phone.Do("pick WMS"));
        }
    }
}

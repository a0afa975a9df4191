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
            phone.Do("pick WMS", "tap Articles", "tap ic_list_header", "tap Terminals");
            var screen = phone.Do("tap Crimp terminals");
            Assert.Contains("TRM-0640-CR | Crimp terminal 0.64 mm | 18500", screen);
            Assert.Contains("Discontinued | TRM-0640-OLD", screen);
            Assert.DoesNotContain("HSG", screen);

            screen = phone.Do("pick TRM-0640-CR");
            Assert.Contains("== WMS_ArticlesDrawerPage: TRM-0640-CR", screen);
            Assert.Contains("Min: 5000", screen);
            Assert.Contains("Current: 18500", screen);

            screen = phone.Do("back", "tap Reference", "scan HSG");
            Assert.Contains("HSG-2W-SL | Sealed housing 2 ways | 2400", screen);
            Assert.Contains("Count: 3", screen);

            screen = phone.Do("tap Reference", "scan XYZ-404");
            Assert.Contains("[alert] There are no Articles", screen);
            Assert.DoesNotContain("[alert]", phone.Do("answer Ok"));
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

            screen = phone.Do("tap Closed");
            Assert.Contains("BX25-0002", screen);
            Assert.DoesNotContain("BX25-0001", screen);

            screen = phone.Do("pick BX25-0002");
            Assert.Contains("== BoxDrawerManager: Box BX25-0002", screen);
            Assert.Contains("Net /Weight: 82.5 Kg", screen);
        }

        // WMS opens only for whitelisted employees.
        [Fact]
        public void WmsTileIsForWhitelistedEmployees()
        {
            using var phone = new PhoneSession();
            phone.LogIn("jmeyer", "Julia2026");
            Assert.Contains("== UnfunctionalPage: WMS", phone.Do("pick WMS"));
        }
    }
}

using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace GEOS.Tests
{
    // CRM: customer contacts, customer sites, car OEMs; and the tiles only whitelisted employees
    // open.
    public class CrmTests
    {
        [Fact]
        public void ContactsAreFoundAndTheCardCallsAndMails()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick CRM", "tap Contacts");
            Assert.Contains("Carmen Ortega", screen);
            Assert.DoesNotContain("Hugo", screen);

            screen = phone.Do("type searchBar jose");
            Assert.Contains("José Martín", screen);
            Assert.DoesNotContain("Carmen", screen);

            screen = phone.Do("type searchBar ", "pick Carmen");
            Assert.Contains("== InfoCustomerPage", screen);
            Assert.Contains("Purchasing Manager", screen);
            phone.Do("tap +34 983 100 200", "answer Yes", "tap carmen.ortega@autovia.example");
            Assert.Contains("[dialer] +34 983 100 200", PhoneLog.Opened);
            Assert.Contains("[launcher] mailto:carmen.ortega@autovia.example", PhoneLog.Opened);
            Assert.Contains("[toast] Copied", phone.Do("tap ic_copy#2"));
            Assert.Equal("carmen.ortega@autovia.example", Clipboard.GetTextAsync().Result);
        }

        [Fact]
        public void ContactFiltersNarrowTheListAndTheSearch()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick CRM", "tap Contacts", "tap ic_filterWhite", "type Group Motrix", "select Country France");
            var screen = phone.Do("tap Apply filter");
            Assert.Contains("Claire Lefèvre", screen);
            Assert.Contains("Count: 1", screen);

            // The search keeps the applied filters: Lukas is in Germany.
            screen = phone.Do("type searchBar lu");
            Assert.DoesNotContain("Lukas", screen);

            screen = phone.Do("type searchBar ", "tap ic_filterWhite", "tap Clear", "tap Apply filter");
            Assert.Contains("Lukas Becker", screen);
            Assert.Contains("Rosa Hernández", screen);
        }

        [Fact]
        public void SitesAreListedByRegionAndTheSiteCardCallsMapsAndBrowses()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick CRM", "tap Sites");
            Assert.Contains("Autovia", screen);
            Assert.Contains("Count: 3", screen);

            screen = phone.Do("tap NAFTA");
            Assert.Contains("Carroza", screen);
            Assert.DoesNotContain("Autovia", screen);
            Assert.Contains("Count: 1", screen);

            screen = phone.Do("tap All", "tap Autovia");
            Assert.Contains("Autovia Zaragoza", screen);
            screen = phone.Do("tap Autovia Valladolid");
            Assert.Contains("== SiteInfo: Autovia - Autovia Valladolid", screen);
            Assert.Contains("Avenida de Burgos 45, 47009 Castilla y León, Spain", screen);
            phone.Do("tap +34 983 100 100", "answer Yes", "tap Avenida de Burgos", "answer Yes", "tap https://autovia.example", "answer Yes");
            Assert.Contains("[dialer] +34 983 100 100", PhoneLog.Opened);
            Assert.Contains(PhoneLog.Opened, l => l.StartsWith("[maps] Avenida de Burgos 45"));
            Assert.Contains("[browser] https://autovia.example", PhoneLog.Opened);
        }

        // A country filter keeps the sites of that country, with or without a sales owner.
        [Fact]
        public void SiteFilterByCountryKeepsSitesWithoutSalesOwner()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick CRM", "tap Sites", "tap ic_filterWhite", "select Country Spain");
            var screen = phone.Do("tap Apply filter", "tap Autovia");
            Assert.Contains("Autovia Valladolid", screen);
            Assert.Contains("Autovia Zaragoza", screen);
            Assert.DoesNotContain("Motrix", screen);

            // Filters belong to the region they were set in: back there, it is whole again.
            screen = phone.Do("tap NAFTA", "tap All");
            Assert.Contains("Motrix", screen);
            Assert.Contains("Count: 3", screen);
        }

        // A contact with no group or region is listed, and so are those after it.
        [Fact]
        public void ContactsWithoutGroupOrRegionAreListed()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick CRM", "tap Contacts");
            Assert.Contains("Inés Prado", screen);
            Assert.Contains("Youssef Amrani", screen);
        }

        [Fact]
        public void CarOemsAreListedByName()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick CRM", "tap Manufacturers");
            Assert.Contains("== CarOEMManager", screen);
            // Kestrel Cars has no logo.
            var names = new[] { "Autovia", "Brenner Motors", "Kestrel Cars", "Volkar" }.Select(n => screen.IndexOf(n)).ToList();
            Assert.DoesNotContain(-1, names);
            Assert.Equal(names.OrderBy(i => i), names);
        }

        // CRM opens only for whitelisted employees; APM always goes to the unfunctional page.
        [Fact]
        public void CrmTileIsForWhitelistedEmployeesAndApmIsUnfunctional()
        {
            using (var phone = new PhoneSession())
            {
                phone.LogIn("mdubois", "Marc2026");
                Assert.Contains("== UnfunctionalPage: CRM", phone.Do("pick CRM"));
            }
            using (var phone = new PhoneSession())
            {
                phone.LogIn();
                Assert.Contains("== CRMPage", phone.Do("pick CRM"));
                Assert.Contains("== UnfunctionalPage: APM", phone.Do("back", "pick Action Plans"));
            }
        }
    }
}

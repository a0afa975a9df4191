using Xunit;

namespace GEOS.Tests
{
    public class LogInTests
    {
        [Fact]
        public void RightPasswordOpensFirstPageWithTheUsersModules()
        {
            using var phone = new PhoneSession();
            var screen = phone.LogIn();
            Assert.Contains("== FirstPage", screen);
            Assert.Contains("HRM | Human Resources", screen);
            Assert.Contains("TSM | Technical Service", screen);
        }
    }
}

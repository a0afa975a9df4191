/*
 * Tests the log-in page, the first page's module tiles, remember-me, biometrics and push pop-ups
 * through the same text-driven PhoneSession. Two tests pass a shared home folder from NewHome to
 * two sessions in turn, so the second session starts with what the first one stored.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xunit;

namespace GEOS.Tests
{
    // The start: log-in, the first page and its tiles, remember-me, biometrics, push notifications.
    public class LogInTests
    {
        [Fact]
        public void RightPasswordOpensFirstPageWithTheUsersModules()
        {
            using var phone = new PhoneSession();
            // LogIn returns the screen reached after logging in, here the default account's first
            // page.
            var screen = phone.LogIn();
            Assert.Contains("== FirstPage", screen);
            Assert.Contains("HRM | Human Resources", screen);
            Assert.Contains("TSM | Technical Service", screen);
            var flyout = phone.Do("flyout");
            Assert.Contains("[image 16x16 picture]", flyout);
            Assert.Contains("Laura Vidal", flyout);
            Assert.Contains("IT Manager", flyout);
        }

        [Fact]
        public void EmptyFieldsAreMarkedAndAnEmailIsRefused()
        {
            using var phone = new PhoneSession();
            var screen = phone.Do("tap Login");
            // Blank fields are marked inline on each field before any request is made.
            Assert.Contains("Username:   (! Can't be blank. Please add an username.)", screen);
            Assert.Contains("Password:   (! Can't be blank. Please add your password.)", screen);
            // A username containing an e-mail address is refused with an alert, and answering it
            // leaves the log-in page in place.
            screen = phone.Do("type Username lvidal@geos.example", "type Password Laura2026", "tap Login");
            Assert.Contains("[alert] Information: The email you receive a receipt to can't be empty [Ok]", screen);
            Assert.Contains("== LoginPage", phone.Do("answer Ok"));
        }

        [Fact]
        public void WrongPasswordShowsTheServersErrorAndAnUnknownUserTheGenericOne()
        {
            using var phone = new PhoneSession();
            // A known user with a wrong password gets the server's own message. An unknown user
            // gets the generic error.
            Assert.Contains("[alert] Error: The password is not valid for user lvidal [Ok]", phone.LogIn("lvidal", "laura2026"));
            phone.Do("answer Ok");
            Assert.Contains("[alert] Error: Incorrect username or password. Please, try again. [Ok]", phone.LogIn("nobody", "x"));
        }

        [Fact]
        public void UnreachableServerShowsTheNoConnectionPopup()
        {
            using var phone = new PhoneSession();
            // The API base address is replaced before LogIn, so the log-in request fails to reach
            // a server.
            Environment.SetEnvironmentVariable("GEOS_API_URL", "http://127.0.0.1:9/GEOS/API/");
            var screen = phone.LogIn();
            Assert.Contains("== popup PopUpNoConnection ==\n  Error, bad connection.", screen);
            Assert.DoesNotContain("PopUpNoConnection", phone.Do("tap Ok"));
        }

        [Fact]
        public void EachTileOpensItsModulePage()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // Each pair is a tile and the page it must open; SCM leads to CCMPage and APM to
            // UnfunctionalPage.
            foreach (var (tile, page) in new[] { ("HRM", "HRMpage"), ("SRM", "SRMpage"), ("SCM", "CCMPage"), ("CRM", "CRMPage"),
                ("TSM", "TSMPage"), ("APM", "UnfunctionalPage") })
            {
                Assert.Contains("== " + page, phone.Do("pick " + tile));
                // back returns to the first page before the next tile is picked.
                phone.Do("back");
            }
        }

        [Fact]
        public void CrmIsOnlyForWhitelistedEmployeesAndAUserWithoutModulesSeesNone()
        {
            using (var phone = new PhoneSession())
            {
                phone.LogIn("mdubois", "Marc2026");
                // For an account outside the CRM list, the CRM tile opens the placeholder page
                // labelled CRM.
                Assert.Contains("== UnfunctionalPage: CRM", phone.Do("pick CRM"));
            }
            using (var phone = new PhoneSession())
                Assert.Contains("No available modules", phone.LogIn("pruiz", "Pedro2026"));
        }

        [Fact]
        public void RememberMeFillsTheFieldsAtTheNextStart()
        {
            // Both sessions get the same home folder so that the stored log-in survives into the
            // second one.
            var home = NewHome();
            using (var phone = new PhoneSession(home))
            {
                var screen = phone.Do("type Username mdubois", "type Password Marc2026", "tap rememberMe", "tap Login");
                Assert.Contains("[fingerprint] Biometric authentication", screen);
                // Declining the fingerprint keeps the remembered fields but leaves biometrics off,
                // so the next start shows no prompt.
                phone.Do("finger fail");
            }
            using (var phone = new PhoneSession(home))
            {
                Assert.Contains("[edit] Username: mdubois", phone.Screen);
                Assert.Contains("[password] Password: ********", phone.Screen);
                Assert.DoesNotContain("[fingerprint]", phone.Screen);
                // The remembered password logs in without being retyped.
                Assert.Contains("CRM | Customers", phone.Do("tap Login"));
            }
        }

        [Fact]
        public void BiometricsOfferedAtANewLogInServeTheNextStart()
        {
            var home = NewHome();
            using (var phone = new PhoneSession(home))
            {
                phone.Do("type Username mdubois", "type Password Marc2026", "tap rememberMe", "tap Login", "finger ok");
                Assert.True(Preferences.Get("BiometricData", false));
            }
            using (var phone = new PhoneSession(home))
            {
                // With biometrics stored, the next start opens the fingerprint prompt at once, and
                // a good finger goes straight to the first page.
                Assert.Contains("[fingerprint]", phone.Screen);
                var screen = phone.Do("finger ok");
                Assert.Contains("== FirstPage", screen);
                Assert.Contains("CRM | Customers", screen);
            }
        }

        [Fact]
        public void PushNotificationShowsItsPopupForAWhile()
        {
            using var phone = new PhoneSession();
            var screen = phone.Do("push Meeting Room-3");
            // The pushed message appears as a title line and a body line, and the pop-up has
            // closed by the time the screen is returned.
            Assert.Contains("== popup PopUpNotification (closed) ==\n  Meeting\n  Room-3", screen);
        }

        /// <summary>
        /// Each call gives a new folder path under the temp folder, unique through a 32-digit hex
        /// GUID.
        /// </summary>
        static string NewHome() => Path.Combine(Path.GetTempPath(), "geos-tests", Guid.NewGuid().ToString("N"));
    }
}

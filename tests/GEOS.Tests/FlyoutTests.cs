/*
 * Drives a scripted phone session through the side menu with text commands and checks the rendered
 * screen text as substrings. Side effects are checked in Xamarin.Essentials storage, in the push
 * plugin's subscribed topics, in PhoneLog.Opened for external apps and in the clipboard. Each test
 * owns its PhoneSession in a using block, so it is disposed when the test ends. Tests that compare
 * two users open two sessions one after the other.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xunit;

namespace GEOS.Tests
{
    // The flyout: profile, settings, impersonation, companies and their calendar, contacts,
    // support and log-out.
    public class FlyoutTests
    {
        [Fact]
        public void ProfileShowsTheUser()
        {
            // LogIn takes explicit credentials here. The parameterless LogIn used elsewhere logs
            // in the default account whose first page LogInTests checks.
            using (var phone = new PhoneSession())
            {
                phone.LogIn("atorres", "Ana2026");
                var screen = phone.Do("tap Profile");
                // The expected block is matched label by label, including the two-space indent and
                // the line breaks, so a reordered field or a renamed label fails it.
                Assert.Contains("[image 16x16 picture]\n  Ana Torres\n  Username\n  atorres\n  E-mail\n  ana.torres@geos.example\n  Location\n  GMX", screen);
            }
            // Without a photo of their own, the gender's default photo.
            using (var phone = new PhoneSession())
            {
                phone.LogIn("mdubois", "Marc2026");
                Assert.Contains("[image 16x16 picture]\n  Marc Dubois", phone.Do("tap Profile"));
            }
        }

        [Fact]
        public void SettingsSaveLanguageCurrencyAndPageSize()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            Assert.Contains("[combo] Language: English", phone.Do("tap Settings"));
            // Do runs several commands in order and returns the screen after the last one. Save
            // then raises three alerts in turn (currency, language, page size), each needing
            // answer Ok before the next one shows.
            var screen = phone.Do("select Language Spanish", "select Currency MXN", "type Expenses 25", "tap Save");
            Assert.Contains("[alert] Currency:", screen);
            Assert.Contains("[alert] Language:", phone.Do("answer Ok"));
            Assert.Contains("[alert] Expenses counter by page:", phone.Do("answer Ok"));
            // The settings page reopens in the new language, so the combo now shows the Spanish
            // name of the language.
            Assert.Contains("[combo] Language: Espanol", phone.Do("answer Ok"));
            Assert.Equal("es", SecureStorage.GetAsync("SavedISO").Result);
            Assert.Equal("MXN", Preferences.Get("PrefCurrency", ""));
            // The defaults passed to Get, empty and 0, differ from the expected values, so each
            // assert also proves that the key was written.
            Assert.Equal(25, Preferences.Get("CounterItemsInPages", 0));
        }

        // A stored currency that the list no longer holds leaves the choice empty; the other
        // settings are still saved.
        [Fact]
        public void SettingsSaveWhenTheStoredCurrencyIsNoLongerOffered()
        {
            using var phone = new PhoneSession();
            // The preference is set before log-in so that the settings page finds it when it
            // opens.
            Preferences.Set("PrefCurrency", "GBP");
            phone.LogIn();
            // Only the page-size alert is awaited here; the save still completes although the
            // currency choice is empty.
            Assert.Contains("[alert] Expenses counter by page:", phone.Do("tap Settings", "type Expenses 50", "tap Save"));
            Assert.Equal(50, Preferences.Get("CounterItemsInPages", 0));
            // The unoffered currency is left as stored rather than cleared.
            Assert.Equal("GBP", Preferences.Get("PrefCurrency", ""));
        }

        [Fact]
        public void SettingsTurnBiometricsOnAndOff()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // Switching biometrics on and saving asks for a fingerprint first; the flag is stored
            // only after the finger succeeds.
            var screen = phone.Do("tap Settings", "tap Biometrics", "tap Save");
            Assert.Contains("[fingerprint]", screen);
            Assert.Contains("Biometric recognition has been successful.", phone.Do("finger ok"));
            Assert.True(Preferences.Get("BiometricData", false));
            Assert.Contains("The biometric recognition feature has been disabled.", phone.Do("answer Ok", "tap Biometrics", "tap Save"));
            // The default of true proves that the flag was written as false, not merely absent.
            Assert.False(Preferences.Get("BiometricData", true));
        }

        [Fact]
        public void PushTopicsOnlyForUsersWhoMayImpersonate()
        {
            using (var phone = new PhoneSession())
            {
                phone.LogIn();
                var screen = phone.Do("tap Settings", "tap Notification", "tap Save");
                // Switching notifications on with no topic is refused before any subscription is
                // made.
                Assert.Contains("[alert] Topic cannot be empty", screen);
                phone.Do("answer Ok", "type Topic geos-it", "tap Save");
                // The topic typed in settings ends up in the SubscribedTopics collection reached
                // through CrossFirebasePushNotification.Phone.
                Assert.Contains("geos-it", CrossFirebasePushNotification.Phone.SubscribedTopics);
                phone.Do("answer Ok", "tap Notification", "tap Save");
                // Switching notifications off again leaves no topic subscribed at all.
                Assert.Empty(CrossFirebasePushNotification.Phone.SubscribedTopics);
            }
            using (var phone = new PhoneSession())
            {
                // This account lacks the right to impersonate, so settings hide both the
                // notification and the impersonation options.
                phone.LogIn("mdubois", "Marc2026");
                var screen = phone.Do("tap Settings");
                Assert.DoesNotContain("Notification", screen);
                Assert.DoesNotContain("Impersonate", screen);
            }
        }

        [Fact]
        public void ImpersonateAnotherUserAndBack()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // An unknown identity is rejected inline on the field and the form stays open.
            var screen = phone.Do("tap Settings", "tap Impersonate Mode", "type Identity nobody", "tap Accept");
            Assert.Contains("[edit] Identity: nobody  (! Unknown user nobody)", screen);
            screen = phone.Do("type Identity mdubois", "tap Accept");
            Assert.Contains("Identified as mdubois", screen);
            // While impersonating, the first page shows the target's modules, and this tile of the
            // original user is gone.
            Assert.DoesNotContain("TSM", screen);
            Assert.Contains("Marc Dubois", phone.Do("flyout"));
            screen = phone.Do("tap Settings", "tap Impersonate Mode");
            // Tapping Impersonate Mode while impersonating asks to close the mode instead of
            // opening the form again.
            Assert.Contains("[confirm] Close Impersonate", screen);
            screen = phone.Do("answer Yes");
            Assert.DoesNotContain("Identified as", screen);
            Assert.Contains("TSM | Technical Service", screen);
            // The log-out of an impersonated session goes back to the user who began it.
            phone.Do("tap Settings", "tap Impersonate Mode", "type Identity atorres", "tap Accept");
            // Log-out during impersonation lands on FirstPage, not on the log-in page.
            screen = phone.Do("tap Logout");
            Assert.Contains("== FirstPage", screen);
            Assert.Contains("SRM | Purchasing", screen);
        }

        [Fact]
        public void CompaniesByContinentWithCallAndMap()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The first companies view lists the headquarters; GDE is not part of it.
            var screen = phone.Do("tap Companies");
            Assert.Contains("- GES | Headquarters | GEOS Components Spain S.L.", screen);
            Assert.DoesNotContain("GDE", screen);
            // Tapping a continent code replaces the list with that continent's companies.
            screen = phone.Do("tap NA");
            Assert.Contains("- GMX | Plant", screen);
            Assert.DoesNotContain("GES |", screen);
            // A phone number asks for confirmation first; Yes opens the dialer, which becomes the
            // last entry of PhoneLog.Opened.
            phone.Do("tap +52 81 0000 0300", "answer Yes");
            Assert.Equal("[dialer] +52 81 0000 0300", PhoneLog.Opened.Last());
            // The city opens maps with an address built from street, postcode, city and country.
            phone.Do("tap Monterrey", "answer Yes");
            Assert.Equal("[maps] Av. Industrial 400, 64000, Monterrey, Mexico", PhoneLog.Opened.Last());
        }

        // A failed load leaves the page empty behind the no-connection pop-up, with no unhandled
        // error (one that would close the app); the next visit loads again.
        [Fact]
        public void CompaniesLoadAgainAfterAFailedLoad()
        {
            // Standard error is redirected so that any unhandled-error message written during the
            // test can be searched afterwards.
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                // The session's scope ends with the try block, so output from disposal is captured
                // too.
                using var phone = new PhoneSession();
                phone.LogIn();
                // The tap made through Offline fails to load and ends on the no-connection pop-up.
                Assert.Contains("== popup PopUpNoConnection", phone.Offline("tap Companies"));
                // After the pop-up is dismissed, navigating to the FirstPage route and opening
                // Companies again loads the list.
                Assert.Contains("- GES | Headquarters", phone.Do("tap Ok", "go //FirstPage", "tap Companies"));
            }
            finally
            {
                // The real stream is restored in finally so that a failing assert does not leave
                // later tests writing into this buffer.
                Console.SetError(stderr);
            }
            Assert.DoesNotContain("[phone] unhandled", errors.ToString());
        }

        [Fact]
        public void HolidayCalendarShowsTheCompaniesHolidays()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // Dates use next year and the short date pattern ("d") of the current culture, so the
            // strings match the calendar's day labels.
            var year = DateTime.Now.Year + 1;
            // Typing into the calendar moves it to December of that year.
            var screen = phone.Do("tap Companies", "tap ic_calendar", "type calendar " + year + "-12-01");
            var eve = new DateTime(year, 12, 24).ToString("d");
            // A day cell lists the codes of the companies that have a holiday on it.
            Assert.Contains(eve + ": GES", screen);
            screen = phone.Do("tap " + eve);
            // A partial-day company holiday shows its one company, the day, and the start and end
            // times.
            Assert.Contains("- Christmas Eve afternoon | Company holiday | Holidays in: | GES | Day | " + eve + " | Start date | 14:00h | End date | 18:00h", screen);
            var christmas = new DateTime(year, 12, 25).ToString("d");
            // The day's detail is closed before another day is tapped.
            screen = phone.Do("tap ic_close", "tap " + christmas);
            // A holiday shared by two companies lists both codes, separated by a comma.
            Assert.Contains("- Christmas | National holiday | Holidays in: | GES, GFR |", screen);
        }

        [Fact]
        public void ContactsFilterSearchAndCard()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("tap Contacts");
            // Count is the number of contacts shown. The initial five leave out at least one
            // contact, whose name must be absent.
            Assert.Contains("Count: 5", screen);
            Assert.DoesNotContain("Julia", screen);
            screen = phone.Do("tap ic_filterWhite", "select Location Spain", "tap Apply");
            Assert.Contains("Count: 2", screen);
            screen = phone.Do("tap ic_filterWhite", "select Organization GFR", "select Location Spain", "tap Apply");
            // Organization and location must both match, so this pair leaves no contacts.
            Assert.Contains("Count: 0", screen);
            // Clear resets the filters. The second tap closes the panel before the search bar is
            // typed into, and the search text matches a single contact.
            screen = phone.Do("tap ic_filterWhite", "tap Clear", "tap ic_filterWhite", "type searchBar tor");
            Assert.Contains("- AT | Ana Torres | HR Officer | GMX", screen);
            Assert.Contains("Count: 1", screen);
            // Picking a row opens that contact's card.
            screen = phone.Do("pick Ana Torres");
            Assert.Contains("[image 16x16 picture]\n  Ana Torres\n  HR Officer", screen);
            phone.Do("tap +52 81 5555 0101", "answer Yes");
            Assert.Equal("[dialer] +52 81 5555 0101", PhoneLog.Opened.Last());
            // An e-mail address opens a mailto link without a confirmation step.
            phone.Do("tap ana.torres@geos.example");
            Assert.Equal("[launcher] mailto:ana.torres@geos.example", PhoneLog.Opened.Last());
            // #2 selects the second copy icon on the card; the copied text is then read back from
            // the clipboard.
            Assert.Contains("[toast] Copied", phone.Do("tap ic_copy#2"));
            Assert.Equal("ana.t", Clipboard.GetTextAsync().Result);
        }

        [Fact]
        public void SupportOpensTheHelpdesk()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("tap Support");
            // Support opens the browser on the help-desk portal, recorded as the last entry in
            // PhoneLog.
            Assert.Equal("[browser] https://helpdesk.example/servicedesk/customer/portal/1/create/19", PhoneLog.Opened.Last());
        }

        [Fact]
        public void LogoutClearsTheStoredCredentials()
        {
            using var phone = new PhoneSession();
            // Remember-me plus an accepted fingerprint stores the password, the user info and the
            // biometric flag, so log-out has something to clear.
            phone.Do("type Username lvidal", "type Password Laura2026", "tap rememberMe", "tap Login", "finger ok");
            var screen = phone.Do("tap Logout");
            Assert.Contains("== LoginPage", screen);
            // The password field is empty after log-out: the label is followed directly by the
            // line break.
            Assert.Contains("[password] Password: \n", screen);
            Assert.Null(SecureStorage.GetAsync("password").Result);
            Assert.Null(SecureStorage.GetAsync("UserInfo").Result);
            // The default of true proves that the flag was written as false.
            Assert.False(Preferences.Get("BiometricData", true));
        }
    }
}

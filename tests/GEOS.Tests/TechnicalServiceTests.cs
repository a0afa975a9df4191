// TSM (technical service): the jobs of the service sites, their work logs, parts, comments and
// files, the technical assistance reports and the modules found by their QR code, driven on the
// phone against the stand-in server (seed/technical-service.json).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace GEOS.Tests
{
    /// <summary>
    /// Each test builds its own PhoneSession and reads the server back through its own HttpClient
    /// at GEOS_API_URL; the helpers leave the phone on a known page before the test acts.
    /// </summary>
    public class TechnicalServiceTests
    {
        #region Helpers

        // Logs in and lists the jobs of Spain's service sites.
        static string Jobs(PhoneSession phone)
        {
            // Leaves the phone on the jobs list searched for Spain; the counts asserted below
            // refer to this search.
            phone.LogIn();
            return phone.Do("pick TSM", "tap Services", "select Country Spain", "tap Search");
        }

        // A job of the list, by its due date, open on a tab of its drawer.
        static string Job(PhoneSession phone, string due, string tab)
        {
            Jobs(phone);
            // The row is picked by its due-date text, then ic_menuCCM opens the job's drawer,
            // whose entry named by tab is picked.
            return phone.Do("pick " + due, "tap ic_menuCCM", "pick " + tab);
        }

        static string Reports(PhoneSession phone)
        {
            phone.LogIn();
            return phone.Do("pick TSM", "tap Reports", "select Country Spain", "tap Search");
        }

        static string Module(PhoneSession phone)
        {
            phone.LogIn();
            // The QR text carries plant GSZ and serial SN26-00417; the module tests rely on this
            // pair resolving to a module.
            return phone.Do("pick TSM", "tap ic_QRCode.png", "scan https://ecos.teltarex.com?plant=GSZ&sn=SN26-00417");
        }

        static HttpClient Client()
        {
            // Relative paths resolve against BaseAddress, so it must end with a slash for them to
            // be appended after the API path rather than replacing its last segment.
            var client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("GEOS_API_URL")) };
            // A different Basic credential from the one SrmTests sends.
            client.DefaultRequestHeaders.Add("Authorization", "Basic dGVzdDp0ZXN0");
            return client;
        }

        // What the server serves now.
        static JsonNode Served(string path)
        {
            using var client = Client();
            // A non-success status makes GetStringAsync throw, failing the test.
            return JsonNode.Parse(client.GetStringAsync(path).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The first service the server finds in plant GSZ for the code; tests read its status,
        /// logs, parts, comments and attachments.
        /// </summary>
        static JsonNode ServedJob(string code) =>
            Served("TechnicalService/Orders/Services/Find?Plant=GSZ&Code=" + code)["Services"][0];

        /// <summary>
        /// Lists the reports of both plants over a wide window and keeps the one with the code;
        /// Single throws when none or more than one match, failing the test.
        /// </summary>
        static JsonNode ServedReport(string code) =>
            Served("TechnicalService/Orders/Reports?FromDate=2026-01-01&ToDate=2027-12-31&Plants=GSZ,GSB")["TechnicalAssistanceReports"]
                .AsArray().Single(r => (string)r["Code"] == code);

        // A PDF's text (the stand-in writes it uncompressed).
        static string Text(byte[] pdf) => Encoding.Latin1.GetString(pdf);

        /// <summary>
        /// Reads a file the app saved into the session's documents folder; Latin-1 maps every byte
        /// to one character, so binary parts of a PDF decode without error.
        /// </summary>
        static string Saved(PhoneSession phone, string name) => Text(File.ReadAllBytes(Path.Combine(phone.Home, "documents", name)));

        #endregion

        [Fact]
        public void JobsOfACountryAreTheJobsOfItsSitesDueInThePeriod()
        {
            using var phone = new PhoneSession();
            var screen = Jobs(phone);
            // A row reads offer code | customer site | status | due date.
            Assert.Contains("OF26-0390 | Autovia - Vigo | To do | 12/18/2026", screen);
            Assert.Contains("OF26-0421 | Ibercar - Martorell | Done | 11/20/2026", screen);
            Assert.DoesNotContain("OF26-0455", screen);
            Assert.DoesNotContain("OF25-0102", screen);
            // Seven jobs match Spain's sites in the period; OF26-0455 and OF25-0102 are left out
            // of it.
            Assert.Contains("Count: 7", screen);
            screen = phone.Do("select Sites GSB");
            // Choosing site GSB alone leaves one job, and the Vigo job drops out.
            Assert.Contains("Count: 1", screen);
            Assert.DoesNotContain("OF26-0390", screen);
        }

        [Fact]
        public void AJobMovesThroughItsWorkflowAndTheListShowsIt()
        {
            using var phone = new PhoneSession();
            Jobs(phone);
            var screen = phone.Do("pick To do", "tap ic_plus_white");
            // From To do the workflow offers Start and Cancel job, plus Cancel to close the menu.
            Assert.Contains("[choose] Action: [Start][Cancel job][Cancel]", screen);
            screen = phone.Do("answer Start");
            Assert.Contains("In progress", screen);
            var job = ServedJob("OT26-0412-01");
            // The job picked as To do is OT26-0412-01 on the server; Start sets its status id to
            // 74 and appends a changelog entry naming both statuses.
            Assert.Equal(74, (int)job["Status"]["Id"]);
            Assert.Equal("Status changed from To do to In progress", (string)job["Changelog"].AsArray().Last()["Contents"]);
            // Moving up to the list shows the row with its new status.
            Assert.Contains("OF26-0390 | Autovia - Vigo | In progress | 12/18/2026", phone.Do("up"));
        }

        [Fact]
        public void WorkTimeIsLoggedAndDeleted()
        {
            using var phone = new PhoneSession();
            // The seeded logs add up to 08:30; a new log from 09:00 to 11:30 adds 2:30, so the
            // total becomes 11:00.
            Assert.Contains("Total time: 08:30", Job(phone, "12/10/2026", "Work Log"));
            var screen = phone.Do("tap New", "type Start 09:00", "type Stop 11:30", "tap Save");
            Assert.Contains("Worklog added successfully", screen);
            Assert.Contains("Total time: 11:00", phone.Do("answer Ok"));
            var logs = ServedJob("OT26-0412-02")["WorkLogs"].AsArray();
            // The server stores the end as today's date with the typed time; the date is formatted
            // in the current culture, which here is the default one.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " 11:30:00", (string)logs.Last()["EndTime"]);
            Assert.Equal("Laura Vidal", (string)logs.Last()["Creator"]["FullName"]);
            // Deleting the new log brings the total back to 08:30 and leaves the two seeded logs
            // on the server.
            phone.Do("pick 11:30", "tap ic_deleteBasket.png", "answer Yes", "answer Ok");
            Assert.Contains("Total time: 08:30", phone.Screen);
            Assert.Equal(2, ServedJob("OT26-0412-02")["WorkLogs"].AsArray().Count);
        }

        [Fact]
        public void SparePartsAreAddedByScanningEditedAndRemoved()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Parts");
            // Tapping Reference opens the scanner, and the scanned code finds the part SPR-2002.
            var screen = phone.Do("tap New", "tap Reference", "scan SPR-2002");
            Assert.Contains("SPR-2002 | Spring probe 2.5 mm", screen);
            // Checking the part and typing a quantity of 3 adds it; the answer dismisses the
            // confirmation.
            screen = phone.Do("check SPR-2002", "type SPR-2002 3", "tap Save", "answer Ok");
            Assert.Contains("SPR-2002 | Spring probe 2.5 mm | 3", screen);
            Assert.Equal(3, (int)ServedJob("OT26-0412-02")["Parts"].AsArray().Single(p => (string)p["Reference"] == "SPR-2002")["Quantity"]);
            // VLV-3100 is a seeded part: picking it opens its editor, where the quantity is
            // changed to 4 and saved.
            Assert.Contains("VLV-3100 | Pneumatic valve 5/2 | 4", phone.Do("pick VLV-3100", "type Quantity 4", "tap Save"));
            Assert.Equal(4, (int)ServedJob("OT26-0412-02")["Parts"].AsArray().Single(p => (string)p["Reference"] == "VLV-3100")["Quantity"]);
            // Delete removes the part from both the list and the server.
            Assert.DoesNotContain("VLV-3100 | Pneumatic", phone.Do("pick VLV-3100", "tap Delete"));
            Assert.DoesNotContain(ServedJob("OT26-0412-02")["Parts"].AsArray(), p => (string)p["Reference"] == "VLV-3100");
        }

        [Fact]
        public void CommentsAreAddedEditedRemovedAndFiltered()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Comments");
            Assert.Contains("| Bench moved 20 cm to the left.", phone.Do("type Write Bench moved 20 cm to the left.", "tap ic_sendBlue.png"));
            // The posted comment is stored on the server under the job.
            Assert.Contains(ServedJob("OT26-0412-02")["UserComments"].AsArray(), c => (string)c["Contents"] == "Bench moved 20 cm to the left.");
            var screen = phone.Do("longpress Probe block 3", "answer Edit", "type Write Probe block 3 and 4 replaced.", "tap ic_sendBlue.png");
            Assert.Contains("| Probe block 3 and 4 replaced.", screen);
            // Editing the seeded comment rewrites the server's first comment in place rather than
            // adding one.
            Assert.Equal("Probe block 3 and 4 replaced.", (string)ServedJob("OT26-0412-02")["UserComments"][0]["Contents"]);
            Assert.DoesNotContain("Bench moved", phone.Do("longpress Bench moved", "answer Remove"));
            // Removing the comment just posted leaves the two seeded ones.
            Assert.Equal(2, ServedJob("OT26-0412-02")["UserComments"].AsArray().Count);
            // With the user filter set to another author, only that author's comment is shown.
            screen = phone.Do("tap ic_adjustBlue.png", "select User Pedro", "tap Apply filter");
            Assert.Contains("Calibration certificate left at the line office.", screen);
            Assert.DoesNotContain("Probe block", screen);
        }

        [Fact]
        public void AttachmentsAreOpenedAddedFromThePhoneAndDeleted()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/18/2026", "Attachments");
            phone.Do("tap Bench layout.pdf", "answer Yes");
            // Tapping a listed file and confirming saves it to the documents folder, where its
            // text is read back.
            Assert.Contains("Bench at station 14", Saved(phone, "Bench layout.pdf"));
            // Writes a small PNG into the session's media folder so the gallery pick has a picture
            // to offer.
            Directory.CreateDirectory(Path.Combine(phone.Home, "media"));
            File.WriteAllBytes(Path.Combine(phone.Home, "media", "bench.png"), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAFklEQVR4nGOIWnCHJMQwqmFUw/DVAABbMdYQb9hXMAAAAABJRU5ErkJggg=="));
            var screen = phone.Do("tap New", "tap ic_action_gallery", "answer Ok", "tap Add");
            // The server names the upload with an IMG_ prefix; the list on screen must show the
            // same name.
            var photo = (string)ServedJob("OT26-0412-01")["Item"]["Attachments"].AsArray().Last()["FileName"];
            Assert.StartsWith("IMG_", photo);
            Assert.Contains(photo, screen);
            Assert.Contains("Attachment successfully eliminated", phone.Do("tap ic_shortcut_close", "answer Yes"));
            phone.Do("answer Ok");
            // After the delete only the uploaded photo is left, so the delete removed the seeded
            // file and not the new one.
            Assert.Equal(new[] { photo }, ServedJob("OT26-0412-01")["Item"]["Attachments"].AsArray().Select(a => (string)a["FileName"]));
        }

        [Fact]
        public void AReportIsCreatedFromTheSelectedFinishedJobs()
        {
            using var phone = new PhoneSession();
            Jobs(phone);
            // Entering report mode asks for two confirmations before jobs can be checked; two
            // finished jobs are checked by due date.
            phone.Do("tap sendReport.png", "answer Ok", "answer Ok", "check 12/10/2026", "check 12/11/2026");
            var screen = phone.Do("tap sendReport.png");
            Assert.Contains("[combo] Customer: Autovia - Vigo", screen);
            // Save first refuses without a requester.
            Assert.Contains("Please select the requester first", phone.Do("tap Save"));
            screen = phone.Do("answer Ok", "select Requester Diego", "select Contacts Elena", "type Remarks Calibration and training done.", "tap Save");
            Assert.Contains("Report successfully created", screen);
            phone.Do("answer Ok");
            var report = ServedReport("TAR26-0009");
            // The new report is stored as a Draft with the chosen requester and contact ids.
            Assert.Equal(702, (int)report["Requester"]["Id"]);
            Assert.Equal(701, (int)report["Contact"]["Id"]);
            Assert.Equal("Draft", (string)report["Status"]["Name"]);
            // The calibration is in report TAR26-0007 already: only the training is reported.
            Assert.Equal(new[] { "OT26-0412-03" }, report["Items"].AsArray().Select(i => (string)i["Partnumber"]));
        }

        [Fact]
        public void ReportsOfACountryAreListed()
        {
            using var phone = new PhoneSession();
            var screen = Reports(phone);
            // A row reads status | offer code | customer site | number of services.
            Assert.Contains("Completed | OF26-0390 | Autovia - Vigo | 1 Service", screen);
            Assert.Contains("Draft | OF26-0421 | Ibercar - Martorell | 1 Service", screen);
            Assert.Contains("Count: 2", screen);
        }

        [Fact]
        public void AReportIsEditedAndChangesStatus()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            // The Draft report is opened, given a contact and remarks, and saved.
            var screen = phone.Do("pick Draft", "select Contacts Marta", "type Remarks Seals replaced as well.", "tap Save");
            Assert.Contains("Report successfully edited", screen);
            var report = ServedReport("TAR26-0008");
            Assert.Equal("Seals replaced as well.", (string)report["Remarks"]);
            // The chosen contact is saved as id 703.
            Assert.Equal(703, (int)report["Contact"]["Id"]);
            // Once edited, the report's workflow offers Complete.
            Assert.Contains("Completed", phone.Do("answer Ok", "tap ic_plus_white", "answer Complete"));
        }

        [Fact]
        public void ACompletedReportIsValidatedOnce()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            Assert.Contains("validated the report correctly", phone.Do("pick Completed", "tap Validate"));
            // Validating the completed report marks it Validated on the server.
            Assert.Equal("Validated", (string)ServedReport("TAR26-0007")["Status"]["Name"]);
            var job = ServedJob("OT26-0412-02");
            // The report's job gets the logged-in user as validator and a closing comment.
            Assert.Equal("Laura Vidal", (string)job["Validator"]["FullName"]);
            Assert.Equal("Project has been Completed", (string)job["UserComments"].AsArray().Last()["Contents"]);
            // A second validation is refused, and so is validation of the Draft report.
            Assert.Contains("App can't be validated", phone.Do("answer Ok", "tap Validate"));
            Assert.Contains("doesn't allow", phone.Do("answer Ok", "up", "pick Draft", "tap Validate"));
            phone.Do("answer Ok");
        }

        [Fact]
        public void AnExportedReportOpensAsPdf()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            // The Draft report has no PDF; the Completed one is saved under its title rather than
            // its code.
            Assert.Contains("No pdf", phone.Do("pick Draft", "tap PDF"));
            phone.Do("answer Ok", "up", "pick Completed", "tap PDF");
            var pdf = Saved(phone, "Calibration line 2.pdf");
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Technical assistance report TAR26-0007", pdf);
        }

        [Fact]
        public void AReportIsSignedByBothAndMailed()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            var screen = phone.Do("pick Draft", "tap sendReport.png");
            // The send page lists the report's contact as a recipient.
            Assert.Contains("Marta Puig", screen);
            // Both signatures are drawn and saved and a language is chosen before sending.
            phone.Do("tap English", "tap Signature Of Technician", "sign", "tap Save", "tap Signature Of Customer", "sign", "tap Save");
            Assert.Contains("Report successfully sent", phone.Do("tap Send"));
            phone.Do("answer Ok");
            Assert.Equal("Completed", (string)ServedReport("TAR26-0008")["Status"]["Name"]);
            using var client = Client();
            // Downloads the sent report's PDF straight from the server, by report id 602 in GSB,
            // to check both signatures were written into it.
            var pdf = Text(client.GetByteArrayAsync("TechnicalService/Orders/Reports/Download?IdTechnicalAssistanceReport=602&PlantOwner=GSB").GetAwaiter().GetResult());
            Assert.Contains("Signed by the technician: Laura Vidal", pdf);
            Assert.Contains("Signed by the customer: yes", pdf);
        }

        [Fact]
        public void AScannedModuleIsShown()
        {
            using var phone = new PhoneSession();
            var screen = Module(phone);
            // The scanned module opens its drawer page titled with its serial number.
            Assert.Contains("== ModuleTSM_DrawerPage: SN26-00417 ==", screen);
            Assert.Contains("Clip test table - Electrical test", screen);
            Assert.Contains("CON-12F-BK", screen);
            // The Tracking tab shows the module's shipment.
            Assert.Contains("SH26-0981", phone.Do("tap Tracking"));
        }

        [Fact]
        public void AModulesQualityDocumentsAndDrawingOpen()
        {
            using var phone = new PhoneSession();
            Module(phone);
            var screen = phone.Do("tap Documentation");
            // A document with a file shows the file name; one without shows Not yet available.
            Assert.Contains("Fixture Data Sheet | SN26-00417 data sheet.pdf", screen);
            Assert.Contains("Fixture Electrical Sketch | Not yet available", screen);
            // The download icon and its confirmation save the data sheet into documents.
            phone.Do("tap ic_download.png", "answer Yes");
            Assert.Contains("12 ways, 24 V", Saved(phone, "SN26-00417 data sheet.pdf"));
            phone.Do("tap Drawing", "tap ic_pdf_blue.png");
            // The drawing's PDF is saved under the drawing number.
            Assert.Contains("Drawing 3301 revision 2", Saved(phone, "3301.pdf"));
        }

        [Fact]
        public void AModulesPartOpensInTheCatalogue()
        {
            using var phone = new PhoneSession();
            Module(phone);
            // Going through the drawing's components down to the nest part and confirming opens
            // that component's page.
            var screen = phone.Do("tap Drawing", "tap Components", "tap Nest", "tap PCM", "tap Ok");
            Assert.Contains("== ComponentDrawerManager: DET-PR ==", screen);
            Assert.Contains("Presence sensor", screen);
        }

        // The search box keeps the list's inclusive dates and customer country, a report of the
        // last day stays, a card counts the work-log creators past three, a filter keeps a posted
        // comment and leaves out a removed one, and a part just added is edited by its own id.
        [Fact]
        public void NarrowedListsAndNewEntriesAgreeWithTheServer()
        {
            using var phone = new PhoneSession();
            // Reports open with the list's default window; the Completed report matches in the
            // next step.
            Assert.Contains("10 Days | [list] | +1 |", Reports(phone));
            // An end date on the Completed report's own day keeps it, since the window includes
            // its end, and the count stays 2.
            var screen = phone.Do("type End 12/10/2026");
            Assert.Contains("Completed | OF26-0390", screen);
            Assert.Contains("Count: 2", screen);
            // Switching to services, searching, then narrowing by dates, country and the search
            // text.
            phone.Do("back", "tap Services", "tap Search", "type Start 12/10/2026", "type End 12/18/2026");
            screen = phone.Do("tap ic_filterWhite", "select Country Spain", "tap Apply filter", "type searchBar OF26");
            // Both jobs at the window's ends stay, so the search keeps both bounds inclusive.
            Assert.Contains("Done | 12/10/2026", screen);
            Assert.Contains("To do | 12/18/2026", screen);
            Assert.DoesNotContain("Lusomotor", screen);
            // Posts a comment and removes the seeded one on the Done job, so the filter below sees
            // one new comment and one removed.
            phone.Do("pick Done | 12/10/2026", "tap ic_menuCCM", "pick Comments", "type Write Bench moved.", "tap ic_sendBlue.png", "longpress Probe block 3", "answer Remove");
            screen = phone.Do("tap ic_adjustBlue.png", "select User Laura", "tap Apply filter");
            // The filter set to the logged-in user keeps the comment just posted and leaves out
            // the removed one.
            Assert.Contains("| Bench moved.", screen);
            Assert.DoesNotContain("Probe block 3", screen);
            phone.Do("tap ic_menuCCM", "pick Parts", "tap New", "type Reference SPR-2002", "tap ic_searchblue", "check SPR-2002", "type SPR-2002 3", "tap Save", "answer Ok");
            // SPR-2002 was added with 3 and is then edited to 5.
            Assert.Contains("SPR-2002 | Spring probe 2.5 mm | 5", phone.Do("pick SPR-2002", "type Quantity 5", "tap Save"));
            // The server holds 5 for SPR-2002, so the edit reached the part just added and not
            // another row.
            Assert.Equal(5, (int)ServedJob("OT26-0412-02")["Parts"].AsArray().Single(p => (string)p["Reference"] == "SPR-2002")["Quantity"]);
        }

        // A module still in production: its open tracking leaves the end of production blank, and a
        // document of a type the app does not list leaves the others shown.
        [Fact]
        public void AModuleInProductionIsShown()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // No alert on scanning the second module, which is still in production.
            Assert.DoesNotContain("[alert]", phone.Do("pick TSM", "tap ic_QRCode.png", "scan https://ecos.teltarex.com?plant=GSZ&sn=SN26-00418"));
            var screen = phone.Do("tap Tracking");
            Assert.Contains("PO-4500123", screen);
            Assert.Contains("12/07/2026", screen);
            // The date of a default DateTime must not show where the end of production is still
            // open.
            Assert.DoesNotContain("01/01/0001", screen);
            // The data sheet still shows although another document has a type the app does not
            // list.
            Assert.Contains("Fixture Data Sheet | SN26-00418 data sheet.pdf", phone.Do("tap Documentation"));
        }

        // A date moved back to the loaded window shows the whole list again, and a country without
        // jobs leaves no empty state behind the next country's jobs.
        [Fact]
        public void ListsComeBackWholeAfterANarrowerOrEmptySearch()
        {
            using var phone = new PhoneSession();
            // Six months either side of today, written in the invariant MM/dd/yyyy form, so the
            // typed text matches the date format the app's fields use under any culture.
            var loadedStart = DateTime.Today.AddMonths(-6).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            var loadedEnd = DateTime.Today.AddMonths(6).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            Reports(phone);
            // A later start leaves one report; moving the start back shows both again.
            Assert.Contains("Count: 1", phone.Do("type Start 12/01/2026"));
            Assert.Contains("Count: 2", phone.Do("type Start " + loadedStart));
            phone.Do("back", "tap Services", "tap Search");
            // Services go from 7 to 4 with a later start and back to 7; an earlier end gives 3,
            // and moving it out again gives 7.
            Assert.Contains("Count: 4", phone.Do("type Start 12/12/2026"));
            Assert.Contains("Count: 7", phone.Do("type Start " + loadedStart));
            Assert.Contains("Count: 3", phone.Do("type End 12/12/2026"));
            Assert.Contains("Count: 7", phone.Do("type End " + loadedEnd));
            // Mexico yields the empty state; switching back to Spain with a narrower end date
            // shows 5 jobs and no empty-state text.
            Assert.Contains("There are no Jobs", phone.Do("type End 12/20/2026", "tap Spain", "select Country Mexico", "tap Search"));
            var screen = phone.Do("tap Mexico", "select Country Spain", "tap Search");
            Assert.Contains("Count: 5", screen);
            Assert.DoesNotContain("There are no Jobs", screen);
        }

        // Filters set back to their defaults show the whole list again.
        [Fact]
        public void FiltersBackAtTheirDefaultsShowEverything()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Change logs");
            // A from date after the creation entry hides it; an early from date counts as the
            // default and shows it again.
            Assert.DoesNotContain("Service created", phone.Do("tap ic_adjustBlue.png", "type From 12/05/2026", "tap Apply filter"));
            Assert.Contains("Service created", phone.Do("tap ic_adjustBlue.png", "type From 01/01/2020", "tap Apply filter"));
            phone.Do("tap ic_menuCCM", "pick Comments");
            // The comment filter behaves the same way.
            Assert.DoesNotContain("Probe block", phone.Do("tap ic_adjustBlue.png", "type From 12/09/2026", "tap Apply filter"));
            Assert.Contains("Probe block", phone.Do("tap ic_adjustBlue.png", "type From 01/01/2020", "tap Apply filter"));
        }

        [Fact]
        public void AContactPickedForAReportWithoutOneIsSaved()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            // A contact picked for a Draft report that had none is saved without any other change.
            Assert.Contains("Report successfully edited", phone.Do("pick Draft", "select Contacts Marta", "tap Save"));
            Assert.Equal(703, (int)ServedReport("TAR26-0008")["Contact"]["Id"]);
        }

        // A phone whose calendar is not the Gregorian one logs work time on the same day.
        [Fact]
        public void WorkTimeIsLoggedOnTheDayUnderAnotherCalendar()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Work Log");
            // The times are typed under the default culture; only the save runs under the Thai
            // calendar.
            phone.Do("tap New", "type Start 09:00", "type Stop 11:30");
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                phone.Do("tap Save", "answer Ok");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The invariant culture keeps the expected date Gregorian, so the saved end must carry
            // today's Gregorian date and the typed time.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 11:30:00", (string)ServedJob("OT26-0412-02")["WorkLogs"].AsArray().Last()["EndTime"]);
        }

        #region Rules and error paths

        [Fact]
        public void OnlyFinishedJobsWithWorkLogsOfOneOrderMakeAReport()
        {
            using var phone = new PhoneSession();
            Jobs(phone);
            phone.Do("tap sendReport.png", "answer Ok", "answer Ok");
            // Report mode refuses a job that is not Done.
            Assert.Contains("Only services in DONE state", phone.Do("check 01/15/2027", "tap sendReport.png"));
            // It then refuses a job without work logs.
            Assert.Contains("registered WorkLogs", phone.Do("answer Ok", "check 01/10/2027", "tap sendReport.png"));
            // Then it refuses jobs of two different offers; each refusal is dismissed before the
            // next check.
            Assert.Contains("different OfferIDs", phone.Do("answer Ok", "check 12/10/2026", "check 11/20/2026", "tap sendReport.png"));
            phone.Do("answer Ok");
        }

        [Fact]
        public void WorkTimeNeedsAStartBeforeItsStop()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Work Log");
            // A start after its stop keeps the add page open with no alert.
            var screen = phone.Do("tap New", "type Start 11:00", "type Stop 09:00", "tap Save");
            Assert.Contains("== AddWorkLogPage", screen);
            Assert.DoesNotContain("[alert]", screen);
            // With start equal to stop, both 09:00, the app asks for the end date instead.
            Assert.Contains("Please select the end date", phone.Do("type Start 09:00", "tap Save"));
            phone.Do("answer Ok");
            // Nothing reached the server: the job still has its two seeded logs.
            Assert.Equal(2, ServedJob("OT26-0412-02")["WorkLogs"].AsArray().Count);
        }

        [Fact]
        public void OnlyChosenSparePartsWithAQuantityAreAdded()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Parts");
            // A reference that matches no part is refused; one that matches but has nothing chosen
            // asks for a part and quantity.
            Assert.Contains("Reference must match", phone.Do("tap New", "type Reference XYZ-9", "tap ic_searchblue"));
            Assert.Contains("Select Spare Part and Qty", phone.Do("answer Ok", "type Reference SPR", "tap ic_searchblue", "tap Save"));
            // A checked part with no quantity leaves the page open.
            Assert.Contains("== AddSparePartPage", phone.Do("answer Ok", "check SPR-2001", "tap Save"));
            // The job still has its two seeded parts.
            Assert.Equal(2, ServedJob("OT26-0412-02")["Parts"].AsArray().Count);
        }

        [Fact]
        public void OnlyTheAuthorChangesAComment()
        {
            using var phone = new PhoneSession();
            Job(phone, "12/10/2026", "Comments");
            // A long press on another user's comment offers no menu.
            Assert.DoesNotContain("[choose]", phone.Do("longpress Calibration certificate"));
            // A comment of spaces only is not sent, so no loading state appears and the count
            // stays 2.
            Assert.DoesNotContain("[loading]", phone.Do("type Write    ", "tap ic_sendBlue.png"));
            Assert.Equal(2, ServedJob("OT26-0412-02")["UserComments"].AsArray().Count);
        }

        [Fact]
        public void AReportIsSentOnlyWithRecipientsSignaturesAndLanguage()
        {
            using var phone = new PhoneSession();
            Reports(phone);
            phone.Do("pick Draft", "tap sendReport.png");
            // Send checks the signatures first, then the language.
            Assert.Contains("check whether the signature is correct", phone.Do("tap Send"));
            phone.Do("answer Ok", "tap Signature Of Technician", "sign", "tap Save", "tap Signature Of Customer", "sign", "tap Save");
            Assert.Contains("select a Language", phone.Do("tap Send"));
            // With no recipients left after the close icon removes the contact, Send asks for
            // someone.
            Assert.Contains("Please, select someone", phone.Do("answer Ok", "tap ic_shortcut_close", "answer Yes", "tap English", "tap Send"));
            phone.Do("answer Ok");
            // The report stays a Draft after every refusal.
            Assert.Equal("Draft", (string)ServedReport("TAR26-0008")["Status"]["Name"]);
        }

        [Fact]
        public void ACodeThatNamesNoModuleIsTold()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // A URL without the expected query is rejected as an invalid code.
            Assert.Contains("Invalid Code", phone.Do("pick TSM", "tap ic_QRCode.png", "scan https://example.com/sn=SN26-00417"));
            // A well-formed code for plant GSQ finds no serial number; dismissing returns to the
            // TSM page.
            var screen = phone.Do("answer Ok", "tap ic_QRCode.png", "scan https://ecos.teltarex.com?plant=GSQ&sn=SN26-00417");
            Assert.Contains("Serial number not found", screen);
            Assert.Contains("== TSMPage", phone.Do("answer Ok"));
        }

        // Another technician moves the job meanwhile: the server refuses a transition from the old
        // status and the job keeps the status the phone showed.
        [Fact]
        public void AStaleTransitionIsRefused()
        {
            using var phone = new PhoneSession();
            Jobs(phone);
            phone.Do("pick To do");
            // Applies transition 1402 to the job with id 9101 in GSZ directly on the server, as
            // creator 104, moving it to Cancelled while the phone still shows To do.
            using (var client = Client())
                client.PutAsync("TechnicalService/Orders/Services/Transition?IdPartnumber=9101&IdTransition=1402&PlantOwner=GSZ",
                    new StringContent("{\"Remarks\":\"\",\"CreatorId\":\"104\"}", Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            var screen = phone.Do("tap ic_plus_white", "answer Start");
            // Start is refused from the new status, the server keeps it Cancelled, and the page
            // keeps To do.
            Assert.Contains("does not start from the status Cancelled", screen);
            Assert.Equal("Cancelled", (string)ServedJob("OT26-0412-01")["Status"]["Name"]);
            Assert.Contains("To do", phone.Do("answer Ok"));
        }

        #endregion
    }
}

// HRM attendances and leaves: Marc Dubois (mdubois, GFR, permission 120) works on
// his own records; his approver is Laura Vidal. Seeded dates are days from today.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace GEOS.Tests
{
    /// <summary>
    /// Each test opens its own phone session and disposes it afterwards. Where the app saves, edits
    /// or deletes, the test also reads the server's data over HTTP so that both the screen and the
    /// stored record are checked. Expected dates are built with Day and Iso, which keeps the
    /// asserts tied to today's date.
    /// </summary>
    public class AttendancesLeavesTests
    {
        /// <summary>
        /// Formats a day as the screen shows it, using the current culture's short date pattern;
        /// Day(-4) is four days before today.
        /// </summary>
        static string Day(int fromToday) => DateTime.Today.AddDays(fromToday).ToShortDateString();

        /// <summary>
        /// The yyyy-MM-dd form of the same day, used for typed date fields, query strings and the
        /// server's date fields. It is formatted with the current culture's calendar, so it is only
        /// called while the test culture is in place.
        /// </summary>
        static string Iso(int fromToday) => DateTime.Today.AddDays(fromToday).ToString("yyyy-MM-dd");

        // What the server now serves, asked as the app asks it.
        static JsonNode Serve(string path)
        {
            // Each call builds and disposes its own client, so requests share nothing. The Basic
            // authorization header is fixed.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Basic test");
            // The base address from GEOS_API_URL is concatenated as it is, so it must end with a
            // slash before paths such as HumanResources/. If the variable is unset, the URL is
            // just the relative path and the call throws. The call blocks on the async result
            // because the tests are synchronous.
            var text = client.GetStringAsync(Environment.GetEnvironmentVariable("GEOS_API_URL") + path).GetAwaiter().GetResult();
            return JsonNode.Parse(text);
        }

        /// <summary>
        /// The attendances of one employee from 60 days before today to 60 days after, taken from
        /// the response's Attendance array. This window covers every day offset these tests use.
        /// </summary>
        static JsonArray Attendances(int idEmployee = 3001) =>
            Serve($"HumanResources/Attendance/List?FromDate={Iso(-60)}&ToDate={Iso(60)}&IdEmployee={idEmployee}")["Attendance"].AsArray();

        /// <summary>
        /// The same window and employee for leaves, taken from the Leaves array.
        /// </summary>
        static JsonArray Leaves(int idEmployee = 3001) =>
            Serve($"HumanResources/Leaves/List?FromDate={Iso(-60)}&ToDate={Iso(60)}&IdEmployee={idEmployee}")["Leaves"].AsArray();

        /// <summary>
        /// Returns null once the record is no longer served, which is how a deletion is checked.
        /// </summary>
        static JsonNode Attendance(int id) => Attendances().FirstOrDefault(a => (int)a["Id"] == id);

        /// <summary>
        /// Logs in, picks the HRM module and taps the given tile. The caller owns the returned
        /// session and must dispose it.
        /// </summary>
        static PhoneSession Open(string tile, string user = "mdubois", string password = "Marc2026")
        {
            var phone = new PhoneSession();
            phone.LogIn(user, password);
            phone.Do("pick HRM", "tap " + tile);
            return phone;
        }

        static void PutPdf(PhoneSession phone, string name)
        {
            // The file goes into a media folder under the session's home. The leave tests then tap
            // ic_add and expect this name on the form, so the attachment picker takes the file
            // from there.
            var media = Path.Combine(phone.Home, "media");
            Directory.CreateDirectory(media);
            // A minimal PDF made of a header, one catalog object, a trailer and the end marker.
            // Only its name is checked later, never its content.
            File.WriteAllText(Path.Combine(media, name), "%PDF-1.4\n1 0 obj<</Type/Catalog>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
        }

        [Fact]
        public void AttendanceTilesNeedTheWhitelistOrPermission120()
        {
            using var phone = new PhoneSession();
            // This login lacks the attendance rights but still reaches the HRM module.
            phone.LogIn("obenali", "Omar2026");
            var screen = phone.Do("pick HRM");
            // Expenses is listed, which proves the HRM page did open, so the missing tiles are not
            // just an empty screen.
            Assert.Contains("Expenses", screen);
            Assert.DoesNotContain("List attendances", screen);
            Assert.DoesNotContain("Leaves summary", screen);
        }

        [Fact]
        public void AttendancesListCalendarDayAndSearch()
        {
            using var phone = Open("List attendances");
            var screen = phone.Screen;
            // Each row reads type | date | check-in | check-out | status | worked time; 13:58 to
            // 22:31 gives 08:33.
            Assert.Contains($"Office | {Day(-4)} | 13:58 | 22:31 | Approved | 08:33", screen);
            // 14:05 to 22:00 gives 07:55.
            Assert.Contains($"Business trip | {Day(-5)} | 14:05 | 22:00 | Pending approval | 07:55", screen);
            Assert.Contains("Count: 4", screen);

            // ic_rotate turns the list into a calendar. Tapping today's company-day entry opens a
            // popup with that day's hours.
            screen = phone.Do("tap ic_rotate.png", "tap " + Day(0) + ": GFR");
            Assert.Contains("== popup PopUpToWatchAppointment", screen);
            Assert.Contains("Company day (00:00h - 23:59h)", screen);

            // back closes the popup and the second ic_rotate returns to the list. The search then
            // keeps only the Draft status.
            screen = phone.Do("back", "tap ic_rotate.png", "tap ic_search.png", "tap Status", "check Draft", "tap Apply");
            Assert.Contains("Count: 2", screen);
            Assert.Contains($"Home office | {Day(-2)}", screen);
            // Only the text after the [list] marker is checked, so Approved appearing above the
            // list, such as in the filter, does not count.
            Assert.DoesNotContain("Approved", screen.Substring(screen.IndexOf("[list]")));
        }

        [Fact]
        public void ManagerSeesTheTeamsAttendancesLeavesAndBalance()
        {
            // Logs in with the manager account. The combo is found by the name it shows, the
            // manager's own, and set to the team member.
            using var phone = Open("List attendances", "lvidal", "Laura2026");
            var screen = phone.Do("select Laura Pedro");
            Assert.Contains($"Office | {Day(-3)} | 08:00 | 16:30 | Approved", screen);
            Assert.Contains("Count: 1", screen);

            // After back, the leave list is switched the same way, from the manager to the other
            // team member.
            screen = phone.Do("back", "tap List leaves", "select Laura Marc");
            Assert.Contains("Medical consultation", screen);
            Assert.Contains("09:00 - 11:00", screen);

            screen = phone.Do("back", "tap Leaves summary", "select Laura Marc");
            Assert.Contains("[combo] Marc Dubois", screen);
            // Row layout: leave type, then each part of the balance with its amount, where 2d 4h
            // is days and hours.
            Assert.Contains("Medical | Backlog | 0 | Regular | 2d 4h", screen);
        }

        [Fact]
        public void RegisterAttendanceWithLocationThenSeveralDays()
        {
            using var phone = Open("List attendances");
            // The phone reads its location from location.json in the session's data folder. Here
            // it is enabled with a fix at 45.7578, 4.832, accuracy 15, and one geocoded place at
            // that point.
            File.WriteAllText(Path.Combine(phone.Home, "data", "location.json"),
                "{\"Enabled\":true,\"Latitude\":45.7578,\"Longitude\":4.832,\"Accuracy\":15,\"Places\":[{\"Latitude\":45.7578,\"Longitude\":4.832,"
                + "\"CountryName\":\"France\",\"Locality\":\"Lyon\",\"PostalCode\":\"69002\",\"Thoroughfare\":\"Rue des Forges\",\"SubThoroughfare\":\"12\"}]}");
            // Hour and Hour#2 are the first and second fields with that label, check-in and
            // check-out. Checking Location reads the fix at once, so the latitude shows before
            // saving.
            var screen = phone.Do("tap New", "select Shift Afternoon", "type Hour 14:00", "type Hour#2 22:00", "select Type Office", "check Location");
            Assert.Contains("Latitude: 45.7578", screen);
            screen = phone.Do("tap Save");
            Assert.Contains("Attendance successfully added", screen);
            screen = phone.Do("answer Ok");
            // The record is saved as Draft; 14:00 to 22:00 gives 08:00.
            Assert.Contains($"Office | {Day(0)} | 14:00 | 22:00 | Draft | 08:00", screen);
            // Single also fails if the save left more than one record dated today.
            var added = Attendances().Single(a => (string)a["CheckInDate"] == Iso(0));
            Assert.Equal(45.7578, (double)added["Location"]["Latitude"], 4);
            Assert.Equal(102, (int)added["Creator"]["Id"]);

            // Several days of one year: one record a day, sent from the list of days.
            var first = DateTime.Today.DayOfYear > 9 ? -9 : 1;
            // first is nine days ago, or tomorrow when today falls within the first nine days of
            // the year, so both days stay in one calendar year. For example, on 5 January
            // DayOfYear is 5, first is 1, and the days are 6 and 7 January; on 20 January the days
            // are 11 and 12 January.
            screen = phone.Do("tap New", "select Shift Afternoon", "type Date " + Iso(first), "type Date#2 " + Iso(first + 1),
                "type Hour 15:00", "type Hour#2 21:00", "select Type Home office", "tap Save");
            // With two different dates, Save opens a popup listing the days instead of saving at
            // once.
            Assert.Contains("== popup PopUpAddMultiAttendances", screen);
            screen = phone.Do("tap Send");
            Assert.Contains("Attendances successfully added", screen);
            phone.Do("answer Ok");
            // The 15:00 check-in tells the new records apart from the seeded ones. ISO dates sort
            // correctly as text.
            var days = Attendances().Where(a => (string)a["CheckInTime"] == "15:00").Select(a => (string)a["CheckInDate"]).OrderBy(d => d);
            // Equal compares whole sequences, so exactly one record per day is required, with none
            // missing and none extra.
            Assert.Equal(new[] { Iso(first), Iso(first + 1) }, days);
        }

        [Fact]
        public void LocationIsTakenOnlyWhenOnTrueAndPrecise()
        {
            using var phone = Open("List attendances");
            var setting = Path.Combine(phone.Home, "data", "location.json");
            // The form stays open while the settings file is rewritten, and each check Location
            // acts on the file as it is at that moment.
            phone.Do("tap New");

            File.WriteAllText(setting, "{\"Enabled\":false}");
            var screen = phone.Do("check Location");
            // With location disabled, the app asks to open the location settings; answering leaves
            // the switch off.
            Assert.Contains("[confirm] Location Settings", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains("[switch] off", screen);

            // A fix flagged as coming from a mock provider is refused even though its accuracy is
            // good.
            File.WriteAllText(setting, "{\"Enabled\":true,\"Latitude\":45.75,\"Longitude\":4.83,\"Accuracy\":10,\"IsFromMockProvider\":true}");
            screen = phone.Do("check Location");
            Assert.Contains("does not correspond to the truth", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains("[switch] off", screen);

            // Accuracy 10 and 15 pass elsewhere while 800 is refused, so the limit lies above 15
            // and at or below 800.
            File.WriteAllText(setting, "{\"Enabled\":true,\"Latitude\":45.75,\"Longitude\":4.83,\"Accuracy\":800}");
            screen = phone.Do("check Location");
            Assert.Contains("Low accuracy location", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains("[switch] off", screen);
            // After a refusal, no coordinates are shown.
            Assert.DoesNotContain("Latitude", screen);
        }

        [Fact]
        public void EditAndDeleteAnAttendance()
        {
            using var phone = Open("List attendances");
            // The Day(-3) row is a manual draft, so picking it opens the edit page.
            var screen = phone.Do("pick " + Day(-3));
            Assert.Contains("== EditAttendance", screen);
            screen = phone.Do("type Hour#2 20:00", "select Type Business trip", "tap Save");
            Assert.Contains("Attendance successfully edited", screen);
            screen = phone.Do("answer Ok");
            // 14:00 to 20:00 gives 06:00, and the edited record is back in Draft.
            Assert.Contains($"Business trip | {Day(-3)} | 14:00 | 20:00 | Draft | 06:00", screen);
            // Record 7 on the server is the Day(-3) attendance.
            Assert.Equal("20:00", (string)Attendance(7)["CheckOutTime"]);

            // The Day(-2) draft, record 8, is deleted from its edit page after the confirmation is
            // answered Yes.
            screen = phone.Do("pick " + Day(-2), "tap ic_deleteBasket.png", "answer Yes");
            Assert.Contains("Success", screen);
            screen = phone.Do("answer Ok");
            Assert.DoesNotContain(Day(-2), screen);
            Assert.Null(Attendance(8));
        }

        [Fact]
        public void SendAttendancesForApproval()
        {
            using var phone = Open("List attendances");
            // A long press enters selection mode and shows a notice, answered Ok. Both drafts are
            // checked and sendReport opens the send form.
            var screen = phone.Do("longpress " + Day(-3), "answer Ok", "check " + Day(-3), "check " + Day(-2), "tap sendReport.png");
            // The approver is already filled in.
            Assert.Contains("[combo] Approver: Laura Vidal", screen);
            screen = phone.Do("tap Send");
            Assert.Contains("Report successfully sent", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains($"Office | {Day(-3)} | 14:00 | 22:30 | Pending approval", screen);
            // Both records now carry the same new status id on the server.
            Assert.Equal(1620, (int)Attendance(7)["Status"]["Id"]);
            Assert.Equal(1620, (int)Attendance(8)["Status"]["Id"]);
        }

        [Fact]
        public void OnlyManualDraftsAreSentOrEdited()
        {
            using var phone = Open("List attendances");
            // An attendance of the clock machine does not open for editing.
            var screen = phone.Do("pick " + Day(-4));
            // A clock-machine record leaves the app on the list page instead of opening
            // EditAttendance.
            Assert.Contains("== AttendancesManager", screen);

            // Select all takes the drafts only.
            screen = phone.Do("longpress " + Day(-3), "answer Do not show again", "check Select");
            // [check] x marks a checked row; a blank marks an unchecked one.
            Assert.Contains($"[check] x | Office | {Day(-3)}", screen);
            Assert.Contains($"[check]   | Business trip | {Day(-5)}", screen);

            // A pending request among the selection is refused and unselected; nothing is sent.
            screen = phone.Do("check " + Day(-5), "tap sendReport.png");
            // A pending record was checked by hand, so sending is refused.
            Assert.Contains("[alert]", screen);
            screen = phone.Do("answer Ok");
            // The refused row is unchecked while the draft stays checked.
            Assert.Contains($"[check]   | Business trip | {Day(-5)}", screen);
            Assert.Contains($"[check] x | Office | {Day(-3)}", screen);
            // The draft still has its earlier status id, which shows nothing was sent.
            Assert.Equal(1618, (int)Attendance(7)["Status"]["Id"]);

            // So is a record of the clock machine.
            screen = phone.Do("check " + Day(-4), "tap sendReport.png");
            Assert.Contains("[alert]", screen);
            screen = phone.Do("answer Ok");
            // The clock-machine row is unchecked after the alert as well.
            Assert.Contains($"[check]   | Office | {Day(-4)}", screen);
        }

        [Fact]
        public void LeavesListCalendarAndSearch()
        {
            using var phone = Open("List leaves");
            var screen = phone.Screen;
            Assert.Contains("09:00 - 11:00", screen);
            // The list shows 2 leaves; one of them has hours.
            Assert.Contains("Count: 2", screen);

            screen = phone.Do("tap ic_rotate.png");
            // The calendar view shows today's company-day entry.
            Assert.Contains(Day(0) + ": GFR", screen);

            screen = phone.Do("tap ic_rotate.png", "tap ic_search.png");
            // Before any filter, the search page lists the full-day draft holiday too.
            Assert.Contains($"Holiday | {Day(-10)} | Full day | Draft | 1d", screen);
            // Setting All day event to No keeps only leaves with hours; 09:00 to 11:00 gives
            // 02:00.
            screen = phone.Do("tap All day event", "tap No", "tap Apply");
            Assert.Contains($"Medical consultation | {Day(-6)} | 09:00 - 11:00 | Approved | 02:00", screen);
            Assert.Contains("Count: 1", screen);
        }

        [Fact]
        public void RequestALeaveWithAPdf()
        {
            using var phone = Open("List leaves");
            PutPdf(phone, "wedding-invitation.pdf");
            // In and Out are the leave's dates, and ic_add attaches the PDF that PutPdf placed in
            // media.
            var screen = phone.Do("tap New", "tap Tips", "type In " + Iso(-3), "type Out " + Iso(-2), "select Type Holiday",
                "select Shift Afternoon", "type Remarks Brother's wedding", "tap ic_add");
            Assert.Contains("wedding-invitation.pdf", screen);
            screen = phone.Do("tap Save");
            Assert.Contains("Leave successfully added", screen);
            screen = phone.Do("answer Ok");
            // The count goes from 2 to 4 for one two-day leave, which the server keeps as the
            // single record checked below.
            Assert.Contains("Count: 4", screen);

            var leave = Leaves().Single(l => (string)l["StartDate"] == Iso(-3));
            Assert.Equal(Iso(-2), (string)leave["EndDate"]);
            Assert.True((bool)leave["AllDayEvent"]);
            Assert.Equal("wedding-invitation.pdf", (string)leave["Attachment"]);
            Assert.Equal("Brother's wedding", (string)leave["Remarks"]);
        }

        [Fact]
        public void EditAndDeleteALeave()
        {
            using var phone = Open("List leaves");
            PutPdf(phone, "booking.pdf");
            // The Day(-10) row is leave 4, a draft with remarks, and tapping it opens its form.
            var screen = phone.Do("tap " + Day(-10));
            Assert.Contains("[edit] Remarks: Long weekend", screen);
            screen = phone.Do("type Remarks Bridge day", "tap ic_add", "tap Save");
            Assert.Contains("Leave successfully edited", screen);
            phone.Do("answer Ok");
            var leave = Leaves().Single(l => (int)l["Id"] == 4);
            Assert.Equal("Bridge day", (string)leave["Remarks"]);
            // The new remarks and the attachment both reached the server.
            Assert.Equal("booking.pdf", (string)leave["Attachment"]);

            screen = phone.Do("tap " + Day(-10));
            Assert.Contains("booking.pdf", screen);
            screen = phone.Do("tap ic_deleteBasket.png", "answer Yes");
            Assert.Contains("Leave successfully eliminated", screen);
            screen = phone.Do("answer Ok");
            Assert.DoesNotContain(Day(-10), screen);
            // The leave is also gone from the server's list.
            Assert.DoesNotContain(Leaves(), l => (int)l["Id"] == 4);

            // An approved leave opens, but is not changed.
            screen = phone.Do("tap " + Day(-6), "type Remarks Changed", "tap Save");
            Assert.Contains("[alert]", screen);
            phone.Do("answer Ok");
            // The server still holds the old remarks of approved leave 6.
            Assert.Equal("Check-up", (string)Leaves().Single(l => (int)l["Id"] == 6)["Remarks"]);
        }

        [Fact]
        public void SendLeavesForApproval()
        {
            using var phone = Open("List leaves");
            // This is the same selection flow as for attendances, applied to the draft holiday.
            var screen = phone.Do("longpress " + Day(-10), "answer Ok", "check " + Day(-10), "tap sendReport.png");
            Assert.Contains("[combo] Approver: Laura Vidal", screen);
            Assert.Contains("Holiday", screen);
            screen = phone.Do("tap Send");
            Assert.Contains("Report succesfully sent", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains("Pending approval", screen);
            // Leave 4 now carries the new status id.
            Assert.Equal(1620, (int)Leaves().Single(l => (int)l["Id"] == 4)["Status"]["Id"]);
        }

        [Fact]
        public void LeaveBalanceSummary()
        {
            using var phone = Open("Leaves summary");
            var screen = phone.Screen;
            // The totals add up: 2d + 1d + 23d gives 26d.
            Assert.Contains("Holidays | Backlog | 2d | Seniority | 1d | Regular | 23d | Total: | 26d", screen);
            // 0 + 2d 4h gives 2d 4h.
            Assert.Contains("Medical | Backlog | 0 | Regular | 2d 4h | Total: | 2d 4h", screen);
            // Remaining is the total with nothing enjoyed or being enjoyed: 4h 30m - 0 - 0 gives
            // 4h 30m.
            Assert.Contains("Compensatory | Backlog | 4h 30m | Regular | 0 | Total: | 4h 30m | Enjoyed | 0 | Enjoying | 0 | Remaining | 4h 30m", screen);
        }

        // Laura's balance, her search page with a night shift in range, and the expense pickers
        // in name order (the phone's select takes the first item that holds the text).
        [Fact]
        public void BalanceOvernightSearchAndSortedExpensePickers()
        {
            using var phone = Open("List attendances", "lvidal", "Laura2026");
            // Each figure sits on the trimmed line just above its label, so Shown reads the line
            // before Recorded, Expected or Balance. A missing label makes IndexOf return -1, and
            // the lookup then throws.
            var lines = phone.Screen.Split('\n').Select(l => l.Trim()).ToList();
            TimeSpan Shown(string label)
            {
                var text = lines[lines.IndexOf(label) - 1];
                var parts = text.TrimStart('-').Split(':');
                var span = new TimeSpan(int.Parse(parts[0]), int.Parse(parts[1]), 0);
                // A leading minus makes the span negative: -01:30 gives minus one hour thirty.
                return text.StartsWith("-") ? -span : span;
            }
            // Balance is Recorded minus Expected. For example, 07:00 recorded against 08:00
            // expected should show -01:00.
            Assert.Equal(Shown("Recorded") - Shown("Expected"), Shown("Balance"));

            var screen = phone.Do("tap ic_search.png");
            // A night shift ending the next morning is shown with (+1) and raises no alert.
            Assert.Contains($"Office | {Day(-11)} | 22:00 | 06:00(+1) | Draft", screen);
            Assert.DoesNotContain("[alert]", screen);

            // Two backs return to the HRM page. select Type n takes the first type holding an n,
            // so Dinner must sort before any other such type.
            screen = phone.Do("back", "back", "tap Expenses", "tap New", "select Payment card", "select Type n");
            Assert.Contains("[combo] Payment: Company card", screen);
            Assert.Contains("[combo] Type: Dinner", screen);
            // back from the new expense is confirmed with Yes. The picker of an existing expense
            // is then checked the same way.
            screen = phone.Do("back", "answer Yes", "pick Repsol", "select Payment card");
            Assert.Contains("[combo] Company card", screen);
        }

        // Laura's night attendance is on a shift she no longer has: it opens with no shift, asks
        // for one on save, and is deleted.
        [Fact]
        public void AttendanceOnAShiftNoLongerHeld()
        {
            using var phone = Open("List attendances", "lvidal", "Laura2026");
            var screen = phone.Do("pick " + Day(-11));
            // The shift combo is empty because the record's shift is not among the user's shifts.
            Assert.Contains("[combo] Shift: \n", screen);
            Assert.DoesNotContain("[loading]", screen);
            // Valid hours are typed so that the only thing missing is the shift.
            screen = phone.Do("type Out " + Iso(-11), "type Hour 08:00", "type Hour#2 12:00", "tap Save");
            Assert.Contains("[alert] Alert: There is not a selected shift", screen);

            // Deleting still works without a shift.
            screen = phone.Do("answer Ok", "tap ic_deleteBasket.png", "answer Yes");
            Assert.Contains("Attendance successfully eliminated", screen);
            // No loading indicator is left on screen after the delete.
            Assert.DoesNotContain("[loading]", screen);
            screen = phone.Do("answer Ok");
            Assert.DoesNotContain(Day(-11), screen);
        }

        // After Marc, Pedro has no attendance from two days ago: his totals and calendar show none
        // of Marc's, and the range narrows further without an error.
        [Fact]
        public void TeamMemberWithNothingInRange()
        {
            using var phone = Open("List attendances", "lvidal", "Laura2026");
            // The range starts two days ago while the first team member is shown; then the other,
            // who has nothing in that range, is chosen.
            var screen = phone.Do("select Laura Marc", "type Start date " + Iso(-2), "select Marc Pedro");
            Assert.Contains("No attendances", screen);
            // Expected, Recorded and Balance all read 00:00.
            Assert.Contains("00:00\n  Expected\n  00:00\n  Recorded\n  00:00\n  Balance", screen);
            // Narrowing the range to yesterday and switching to the calendar raises no alert and
            // shows no entry for that day.
            screen = phone.Do("type Start date " + Iso(-1), "tap ic_rotate.png");
            Assert.DoesNotContain("[alert]", screen);
            Assert.DoesNotContain(Day(-1) + ":", screen);
        }

        // A phone on the Thai Buddhist calendar sends the dates in the Gregorian year.
        [Fact]
        public void DatesAreSentInTheGregorianYear()
        {
            using var phone = Open("List attendances");
            var culture = CultureInfo.CurrentCulture;
            // Only the Save tap runs under the Thai culture. The finally block restores the
            // earlier culture even when Do throws, so Iso and Day keep producing Gregorian dates
            // for the asserts.
            string Save()
            {
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                try { return phone.Do("tap Save"); }
                finally { CultureInfo.CurrentCulture = culture; }
            }

            phone.Do("tap New", "select Shift Afternoon", "type Hour 14:00", "type Hour#2 22:00", "select Type Office");
            Assert.Contains("Attendance successfully added", Save());
            // A Buddhist-calendar date would be 543 years ahead, so finding the record under the
            // Gregorian ISO date proves the year was converted.
            Assert.Single(Attendances(), a => (string)a["CheckInDate"] == Iso(0));

            phone.Do("answer Ok", "back", "tap List leaves", "tap New", "tap Tips", "type In " + Iso(-3), "type Out " + Iso(-3),
                "select Type Holiday", "select Shift Afternoon");
            Assert.Contains("Leave successfully added", Save());
            Assert.Single(Leaves(), l => (string)l["StartDate"] == Iso(-3));
        }

        [Fact]
        public void AnInvertedPeriodIsRefused()
        {
            using var phone = Open("List attendances");
            // The attendance form does not send check-out before check-in.
            var screen = phone.Do("tap New", "select Shift Afternoon", "type Hour 22:00", "type Hour#2 14:00", "select Type Office", "tap Save");
            Assert.DoesNotContain("successfully", screen);
            // The count is still the seeded 4, so nothing was sent.
            Assert.Equal(4, Attendances().Count);

            // The leave form lets it through; the server refuses and the app says why.
            screen = phone.Do("back", "back", "tap List leaves", "tap New", "type Hour 12:00", "type Hour#2 10:00",
                "select Type Medical", "select Shift Afternoon", "tap Save");
            Assert.Contains("[alert] Error: The end of the leave must be later than its start", screen);
            phone.Do("answer Ok");
            // No leave was added; the seeded 2 remain.
            Assert.Equal(2, Leaves().Count);
        }
    }
}

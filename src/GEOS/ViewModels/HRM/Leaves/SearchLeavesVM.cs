/*
 * Requests the leaves of the employee whose id is stored under "IdEmployee", passing the "Enabled"
 * argument to ServicesLeave, and rewrites each leave in place with display text: dates, status and
 * type labels with colours, a time range, an attachment flag and a readable total time. FirstLoad
 * drives this whole path and always ends by calling FilterLeaves, so the field leavesFromDB is the
 * shared state: the load writes it, and the filter reads it and may replace it. FilterLeaves can
 * also be called on its own after the filter dates or the ApplicationRestrictions choices change,
 * but it then works on whatever leavesFromDB already holds, which may be a list narrowed by an
 * earlier pass. The final list goes both to ApplicationRestrictions.SearchLeavesResult and, as
 * JSON, to device preferences.
 */
using GEOS.Utileries.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Leaves
{
    /// <summary>
    /// View model for the employee's own leave search: loads every enabled leave, derives display
    /// labels, colours, times and durations, then narrows the list by the chosen status, type and
    /// date filters.
    /// </summary>
    public class SearchLeavesVM : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// Lower bound of the date filter; FilterLeaves keeps a leave only when the first date of
        /// its Lapse is on or after this value.
        /// </summary>
        private DateTime beginDateToFilter;
        /// <summary>
        /// Upper bound of the date filter, compared inclusively with the last date of each Lapse;
        /// lapse dates parse to midnight, so a leave ending on this day passes whenever this value
        /// is midnight or later on that same day.
        /// </summary>
        private DateTime endDateToFilter;

        /// <summary>
        /// Holds the loaded leaves and, after filtering with at least one match, is replaced by the
        /// filtered subset, so each filter pass starts from what the previous pass left.
        /// </summary>
        private ObservableCollection<Models.HRM.Leaves.LeaveToDisplay> leavesFromDB;
        #endregion

        #region Properties
        /// <summary>
        /// The setter only stores the value through SetProperty and nothing here filters again, so
        /// FilterLeaves must run afterwards for a new date to take effect.
        /// </summary>
        public DateTime BeginDateToFilter
        {
            get { return beginDateToFilter; }
            set { SetProperty(ref beginDateToFilter, value); }
        }

        /// <summary>
        /// Date filtering needs both this and BeginDateToFilter set, so setting only one of them
        /// leaves the list without any date narrowing.
        /// </summary>
        public DateTime EndDateToFilter
        {
            get { return endDateToFilter; }
            set { SetProperty(ref endDateToFilter, value); }
        }
        #endregion
        /// <summary>
        /// Loads the leaves, shapes each one for display, then filters. On a known service error
        /// code the user may retry until the load succeeds or they choose OK; FilterLeaves runs in
        /// every case, even after a failed load.
        /// </summary>
        public override async Task FirstLoad()
        {
            // The delay and the refresh flag run on every call, including each reload started
            // through FirstLoadCommand.
            await Task.Delay(250);
            // Cleared only at the end, after FilterLeaves has finished, so the indicator covers
            // the fetch, the shaping, any retry dialogs and the filtering.
            IsRefreshing = true;
            try
            {
                // Requires an "IdEmployee" entry in the application properties; without it the
                // indexer throws before the service is called.
                leavesFromDB = await ServicesLeave.GetAllLeaves(Application.Current.Properties["IdEmployee"].ToString(), "Enabled");
                // A null or empty result skips shaping; leavesFromDB then holds that null or empty
                // value, and FilterLeaves publishes it unchanged.
                if (leavesFromDB != null && leavesFromDB.Count > 0)
                {
                    // Each leave object is changed in place, so the strings set here replace the
                    // service values; TotalTime in particular no longer holds its raw form once
                    // this loop has run.
                    foreach (Models.HRM.Leaves.LeaveToDisplay leave in leavesFromDB)
                    {
                        // Lapse is expected as "begin - end", so index 0 is the begin date and
                        // index 2 the end date; a lapse with fewer than three space-separated
                        // parts throws here.
                        leave.LapseSplit = leave.Lapse.Split(' ');
                        // Example: Lapse "03/28/2023 - 04/05/2023" splits into "03/28/2023", "-"
                        // and "04/05/2023", which gives "03/28/2023 - 04/05/2023"; any words after
                        // the third part are left out of the display text.
                        leave.DateToDisplay = leave.LapseSplit[0] + " - " + leave.LapseSplit[2];

                        // Contains rather than equality, so any status text that mentions Approved
                        // or Denied maps to that label; everything else, including in-progress
                        // states, is shown as Pending.
                        if (leave.Status.Contains("Approved"))
                        {
                            // Colour and StatusName are set in the same branch, so a label and its
                            // colour always change together, here and in the retry copy below.
                            leave.StatusColorHTML = "#006738";
                            leave.StatusName = "Approved";
                        }

                        else if (leave.Status.Contains("Denied"))
                        {
                            leave.StatusColorHTML = "#A90533";
                            leave.StatusName = "Denied";
                        }

                        else
                        {
                            leave.StatusColorHTML = "#EEA82E";
                            leave.StatusName = "Pending";
                        }

                        // Matching is exact and case-sensitive, so any spelling other than these
                        // four cases falls to the default branch.
                        switch (leave.Type)
                        {
                            case "Vacation leave":
                                leave.TypeColorHTML = "#58385C";
                                leave.TypeName = "Vacation";
                                break;
                            case "Sick leave":
                                leave.TypeColorHTML = "#0F98B3";
                                leave.TypeName = "Sick";
                                break;
                            case "Complementary leave":
                                leave.TypeColorHTML = "#76768F";
                                leave.TypeName = "Complementary";
                                break;
                            case "Covid 19 leave":
                                leave.TypeColorHTML = "#A9CD80";
                                leave.TypeName = "Covid 19";
                                break;
                            // Unlisted types keep their full server text as TypeName, which is why
                            // the type filter also compares against names such as "Maternal
                            // leave".
                            default:
                                // Every type not listed above shares this one colour.
                                leave.TypeColorHTML = "#9C9ED9";
                                leave.TypeName = leave.Type;
                                break;
                        }

                        // Types outside the three groups below get no TimeRange here and keep
                        // whatever value the service sent. Days must hold at least one entry for
                        // these types, because Days[0] is read.
                        if (leave.Type == "Vacation leave" || leave.Type == "Sick leave" || leave.Type == "Covid 19 leave")
                        {
                            // Days entries hold date-only strings, so the parsed times are
                            // midnight and the range always reads "12:00 AM - 12:00 AM" for these
                            // types.
                            DateTime LeaveBeginDate = DateTime.ParseExact(leave.Days[0].Date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            // The last Days entry is taken as the end, so Days is expected to be
                            // ordered from the first day to the last.
                            DateTime LeaveEndDate = DateTime.ParseExact(leave.Days[leave.Days.Count - 1].Date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            leave.TimeRange = LeaveBeginDate.ToString("hh:mm tt") + " - " + LeaveEndDate.ToString("hh:mm tt");
                        }

                        else if (leave.Type == "Complementary leave")
                        {
                            // TimeAmount is read as "HH:mm - HH:mm" on the first day, combined
                            // with the lapse begin date. Example: "09:00 - 11:30" gives "09:00 AM
                            // - 11:30 AM".
                            DateTime LeaveBeginDate = DateTime.ParseExact(leave.LapseSplit[0] + " " + leave.Days[0].TimeAmount.Split(' ')[0], "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                            // Both times are joined to the same begin date and only their hour and
                            // minute reach the display; TimeAmount needs at least three
                            // space-separated parts or the read at index 2 throws.
                            DateTime LeaveEndDate = DateTime.ParseExact(leave.LapseSplit[0] + " " + leave.Days[0].TimeAmount.Split(' ')[2], "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                            leave.TimeRange = LeaveBeginDate.ToString("hh:mm tt") + " - " + LeaveEndDate.ToString("hh:mm tt");
                        }

                        else if (leave.Type == "Maternal leave" || leave.Type == "Paternal leave" || leave.Type == "Adoption leave" || leave.Type == "Loss prenatal leave")
                        {
                            // These types are parsed from the lapse text and not from Days, so
                            // they do not need Days to hold any entries.
                            DateTime LeaveBeginDate = DateTime.ParseExact(leave.LapseSplit[0], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime LeaveEndDate = DateTime.ParseExact(leave.LapseSplit[2], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            // Month and year come from the end date only. Example: 03/28/2023 to
                            // 04/05/2023 displays "28 - 05 April, 2023". Month name follows the
                            // current culture.
                            leave.DateToDisplay = LeaveBeginDate.ToString("dd") + " - " + LeaveEndDate.ToString("dd") + " " + LeaveEndDate.ToString("MMMM") + ", " + LeaveEndDate.ToString("yyyy");
                            // For these four types DateToDisplay is rebuilt just above, replacing
                            // the numeric text from the top of the loop, and TimeRange shows three
                            // dashes instead of clock times.
                            leave.TimeRange = "---";
                        }

                        // A null list and an empty list both give false, so the attachment flag is
                        // always set here and never left at its service value.
                        if (leave.EvidenceDocuments != null && leave.EvidenceDocuments.Count > 0)
                            leave.HaveAttachment = true;
                        else
                            leave.HaveAttachment = false;

                        // Branch order matters: an "H:mm" value is checked first, and only values
                        // without a colon go through Convert.ToInt32 as minutes. Example: "95"
                        // gives "1 h 35 min"; "2:15" gives "2 h 15 min". Whole days fall through
                        // to the day or days text.
                        if (leave.TotalDays <= 1 && leave.TotalTime.Contains(":"))
                            leave.TotalTime = leave.TotalTime.Split(':')[0] + " h " + leave.TotalTime.Split(':')[1] + " min";
                        else if (leave.TotalDays < 1 && !leave.TotalTime.Contains(":") && Convert.ToInt32(leave.TotalTime) < 60)
                            leave.TotalTime = Convert.ToInt32(leave.TotalTime) + " min";
                        else if (leave.TotalDays < 1 && !leave.TotalTime.Contains(":") && Convert.ToInt32(leave.TotalTime) >= 60)
                            leave.TotalTime = Convert.ToInt32(leave.TotalTime)/60 + " h " + Convert.ToInt32(leave.TotalTime)% 60 + " min";
                        else if (leave.TotalDays == 1)
                            leave.TotalTime = leave.TotalDays + " day";
                        else
                            leave.TotalTime = leave.TotalDays + " days";

                    }
                }
                // The refresh command is set only after a successful load, so it runs the whole
                // load and filter again.
                FirstLoadCommand = new Command(async () => await FirstLoad());
            }
            catch (Exception ex)
            {
                // The code is compared as text, so an exception counts as retryable only when its
                // Message is exactly one of these strings.
                string message = ex.Message;
                // Only these codes, carried as the exception message, offer a retry; any other
                // failure is reported to the user and the screen proceeds with no leaves.
                if (message == "404" || message == "401" || message == "503" || message == "1001" || message == "408")
                {
                    bool retry = false;
                    // The alert returns true for Retry and false for OK; its title shows the raw
                    // code, and its body is the text that ServicesMethodsHelper returns for that
                    // code.
                    retry = await App.Current.MainPage.DisplayAlert("Error " + message, await ServicesMethodsHelper.GetValueOfLenguageMultidioma(message), "Retry", "OK");
                    // Repeats the same load and shaping as above; keep both copies in step when
                    // the display rules change.
                    do
                    {
                        // Because the loop is a do-while, this attempt runs once even when the
                        // user chose OK on the first alert; after that, whether the loop repeats
                        // depends on the answer stored in retry.
                        try
                        {
                            // When this call throws, leavesFromDB is not assigned, so it keeps the
                            // value it had before FirstLoad started.
                            leavesFromDB = await ServicesLeave.GetAllLeaves(Application.Current.Properties["IdEmployee"].ToString(), "Enabled");
                            if (leavesFromDB != null && leavesFromDB.Count > 0)
                            {
                                foreach (Models.HRM.Leaves.LeaveToDisplay leave in leavesFromDB)
                                {
                                    // Uses the same split as the first pass; a lapse with fewer
                                    // than three parts throws into the inner catch, which shows
                                    // the retry alert with that exception's message.
                                    leave.LapseSplit = leave.Lapse.Split(' ');
                                    leave.DateToDisplay = leave.LapseSplit[0] + " - " + leave.LapseSplit[2];

                                    #region SetColorByStatus
                                    if (leave.Status.Contains("Approved"))
                                    {
                                        leave.StatusColorHTML = "#006738";
                                        leave.StatusName = "Approved";
                                    }
                                    else if (leave.Status.Contains("Denied"))
                                    {
                                        leave.StatusColorHTML = "#A90533";
                                        leave.StatusName = "Denied";
                                    }
                                    else
                                    {
                                        leave.StatusColorHTML = "#EEA82E";
                                        leave.StatusName = "Pending";
                                    }
                                    #endregion

                                    #region SetColorByType
                                    switch (leave.Type)
                                    {
                                        case "Vacation leave":
                                            leave.TypeColorHTML = "#58385C";
                                            leave.TypeName = "Vacation";
                                            break;
                                        case "Sick leave":
                                            leave.TypeColorHTML = "#0F98B3";
                                            leave.TypeName = "Sick";
                                            break;
                                        case "Complementary leave":
                                            leave.TypeColorHTML = "#76768F";
                                            leave.TypeName = "Complementary";
                                            break;
                                        case "Covid 19 leave":
                                            leave.TypeColorHTML = "#A9CD80";
                                            leave.TypeName = "Covid 19";
                                            break;
                                        default:
                                            leave.TypeColorHTML = "#9C9ED9";
                                            leave.TypeName = leave.Type;
                                            break;
                                    }
                                    #endregion

                                    // Uses the same Days-based range as the first pass, with the
                                    // same need for Days to hold at least one entry.
                                    if (leave.Type == "Vacation leave" || leave.Type == "Sick leave" || leave.Type == "Covid 19 leave")
                                    {
                                        DateTime LeaveBeginDate = DateTime.ParseExact(leave.Days[0].Date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                        DateTime LeaveEndDate = DateTime.ParseExact(leave.Days[leave.Days.Count - 1].Date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                        leave.TimeRange = LeaveBeginDate.ToString("hh:mm tt") + " - " + LeaveEndDate.ToString("hh:mm tt");
                                    }

                                    else if (leave.Type == "Complementary leave")
                                    {
                                        DateTime LeaveBeginDate = DateTime.ParseExact(leave.LapseSplit[0] + " " + leave.Days[0].TimeAmount.Split(' ')[0], "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                        DateTime LeaveEndDate = DateTime.ParseExact(leave.LapseSplit[0] + " " + leave.Days[0].TimeAmount.Split(' ')[2], "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                        leave.TimeRange = LeaveBeginDate.ToString("hh:mm tt") + " - " + LeaveEndDate.ToString("hh:mm tt");
                                    }

                                    else if (leave.Type == "Maternal leave" || leave.Type == "Paternal leave" || leave.Type == "Adoption leave" || leave.Type == "Loss prenatal leave")
                                    {
                                        DateTime LeaveBeginDate = DateTime.ParseExact(leave.LapseSplit[0], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                        DateTime LeaveEndDate = DateTime.ParseExact(leave.LapseSplit[2], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                        leave.DateToDisplay = LeaveBeginDate.ToString("dd") + " - " + LeaveEndDate.ToString("dd") + " " + LeaveEndDate.ToString("MMMM") + ", " + LeaveEndDate.ToString("yyyy");
                                        leave.TimeRange = "---";
                                    }

                                    if (leave.EvidenceDocuments != null && leave.EvidenceDocuments.Count > 0)
                                        leave.HaveAttachment = true;
                                    else
                                        leave.HaveAttachment = false;

                                    // Worked cases for the shared TotalTime rules: TotalDays 0
                                    // with "45" gives "45 min"; TotalDays 0 with "130" gives "2 h
                                    // 10 min"; TotalDays 1 with "8:00" gives "8 h 00 min", not "1
                                    // day", because the colon test comes first; TotalDays 1
                                    // without a colon gives "1 day"; TotalDays 3 gives "3 days".
                                    // When TotalDays is below 1 and the value has no colon and is
                                    // not numeric, Convert.ToInt32 throws.
                                    if (leave.TotalDays <= 1 && leave.TotalTime.Contains(":"))
                                        leave.TotalTime = leave.TotalTime.Split(':')[0] + " h " + leave.TotalTime.Split(':')[1] + " min";
                                    else if (leave.TotalDays < 1 && !leave.TotalTime.Contains(":") && Convert.ToInt32(leave.TotalTime) < 60)
                                        leave.TotalTime = Convert.ToInt32(leave.TotalTime) + " min";
                                    else if (leave.TotalDays < 1 && !leave.TotalTime.Contains(":") && Convert.ToInt32(leave.TotalTime) >= 60)
                                        leave.TotalTime = Convert.ToInt32(leave.TotalTime) / 60 + " h " + Convert.ToInt32(leave.TotalTime) % 60 + " min";
                                    else if (leave.TotalDays == 1)
                                        leave.TotalTime = leave.TotalDays + " day";
                                    else
                                        leave.TotalTime = leave.TotalDays + " days";
                                }
                            }
                            // Reached only after a successful retry, so both load paths that
                            // finish without throwing assign the refresh command.
                            FirstLoadCommand = new Command(async () => await FirstLoad());
                            // Ends the loop on success; on a further failure the alert's answer
                            // decides whether to try again.
                            retry = false;
                        }
                        catch (Exception ex2)
                        {
                            // On this later failure, any exception offers Retry whatever its
                            // message, unlike the first failure, where only the listed codes do;
                            // choosing OK ends the loop.
                            retry = await App.Current.MainPage.DisplayAlert("Error " + ex2.Message, await ServicesMethodsHelper.GetValueOfLenguageMultidioma(ex2.Message), "Retry", "OK");
                        }
                    } while (retry);
                }
                else
                {
                    // Any other failure replaces the list with an empty collection, so
                    // FilterLeaves publishes an empty result rather than an earlier one.
                    leavesFromDB = new ObservableCollection<Models.HRM.Leaves.LeaveToDisplay>();
                    // The raw exception message is shown with a single OK button, and this path
                    // does not assign FirstLoadCommand.
                    await App.Current.MainPage.DisplayAlert("Error", message, "OK");
                }
            }
            // Reached after a success, after the retry loop ends and after the other-error branch.
            // When every retry failed and the user chose OK, leavesFromDB still holds its value
            // from before this call, and that value is filtered and published again.
            FilterLeaves();
            // Cleared after filtering, whichever path the load took.
            IsRefreshing = false;
        }

        /// <summary>
        /// Applies status, type and date filters in sequence, then publishes the result to
        /// ApplicationRestrictions and stores it as JSON in preferences.
        /// </summary>
        public void FilterLeaves()
        {
            // Assigned only when there are leaves to filter; with a null or empty list the method
            // goes straight to publishing.
            List<Models.HRM.Leaves.LeaveToDisplay> leavestoFilter;

            if (leavesFromDB != null && leavesFromDB.Count > 0)
            {
                // A separate list copy, so narrowing by reassignment never changes the collection
                // that leavesFromDB points to until the final step.
                leavestoFilter = leavesFromDB.ToList();
                // Stays empty unless at least one status or type choice is selected or both dates
                // are set; an empty result at the end keeps leavesFromDB as it is.
                List<Models.HRM.Leaves.LeaveToDisplay> filteredLeaves = new List<Models.HRM.Leaves.LeaveToDisplay>();
                // Emptied after each type that narrows the list, so each type choice starts
                // collecting from nothing.
                List<Models.HRM.Leaves.LeaveToDisplay> filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                List<Models.HRM.Leaves.LeaveToDisplay> filterByStatus = new List<Models.HRM.Leaves.LeaveToDisplay>();
                List<Models.HRM.Leaves.LeaveToDisplay> filterForDates = new List<Models.HRM.Leaves.LeaveToDisplay>();
                // Reassigned for each choice; Exists returns true when any entry in the
                // selected-filter list satisfies it, so a choice counts as selected when some
                // stored filter entry carries that name.
                Predicate<Models.HRM.Leaves.LeaveToDisplay> condition;
                // Every status choice reads this snapshot of the starting list, so a status tested
                // later still finds leaves that an earlier status left out.
                List<Models.HRM.Leaves.LeaveToDisplay> statusSource = leavestoFilter;

                #region Filters By Status
                condition = c => c.StatusName == "Pending";
                // Example: with Pending and Approved selected and a starting list of 2 pending and
                // 3 approved leaves, Pending narrows the list to 2; Approved then adds its 3 to
                // the same collector, and the list becomes all 5.
                bool pending = ApplicationRestrictions.FiltersLeaves.Exists(condition);
                // Each selected filter narrows the working list only when it keeps at least one
                // leave; a filter with no matches is silently ignored and the list stays as it
                // was.
                if (pending)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in statusSource)
                        {
                            if (filter.StatusName == "Pending")
                                filterByStatus.Add(filter);
                        }

                        if (filterByStatus.Count > 0)
                        {
                            // Each selected status adds its matches to those of the previous
                            // ones, always taken from the list as it was before status filtering.
                            leavestoFilter = filterByStatus.Distinct().ToList();
                        }
                    }
                }

                condition = c => c.StatusName == "Approved";
                bool approved = ApplicationRestrictions.FiltersLeaves.Exists(condition);
                if (approved)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in statusSource)
                        {
                            if (filter.StatusName == "Approved")
                                filterByStatus.Add(filter);
                        }

                        if (filterByStatus.Count > 0)
                        {
                            leavestoFilter = filterByStatus.Distinct().ToList();
                        }
                    }
                }

                condition = c => c.StatusName == "Denied";
                bool denied = ApplicationRestrictions.FiltersLeaves.Exists(condition);
                if (denied)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in statusSource)
                        {
                            if (filter.StatusName == "Denied")
                                filterByStatus.Add(filter);
                        }

                        if (filterByStatus.Count > 0)
                        {
                            leavestoFilter = filterByStatus.Distinct().ToList();
                        }
                    }
                }

                // StatusName is only ever set to Approved, Denied or Pending during load, so the
                // loaded leaves are matched against these in-progress names by their raw Status.
                condition = c => c.StatusName == "Requested" || c.StatusName == "Sending to subordinate" || c.StatusName == "Sending to checker" || c.StatusName == "Sending to approver";
                // A Requested or Sending status becomes StatusName Pending during load, so with
                // both Pending and in-progress selected the same leave is collected twice, and
                // Distinct below keeps one copy.
                bool progress = ApplicationRestrictions.FiltersLeaves.Exists(condition);
                if (progress)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in statusSource)
                        {
                            // Uses exact equality, unlike the substring test in FirstLoad, so a
                            // status with extra text around these names is not treated as in
                            // progress.
                            if (filter.Status == "Requested" || filter.Status == "Sending to subordinate" || filter.Status == "Sending to checker" || filter.Status == "Sending to approver")
                                filterByStatus.Add(filter);
                        }

                        if (filterByStatus.Count > 0)
                        {
                            leavestoFilter = filterByStatus.Distinct().ToList();
                        }
                    }
                }

                // Captures the status result only when a status filter was chosen; the type and
                // date steps still work from leavestoFilter.
                if (pending || approved || denied || progress)
                    filteredLeaves = leavestoFilter;
                #endregion
                #region Filters By Type
                // Unlike the status step, each type scans the list as already narrowed, so type
                // choices combine by narrowing. Example: selecting Vacation and Sick on a mixed
                // list leaves only Vacation leaves, because Sick then finds no match and is
                // skipped.
                condition = c => c.TypeName == "Vacation";
                bool vacation = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (vacation)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Vacation")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            // The collector becomes the working list and a new collector is
                            // created, so later types never add to this list object.
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Sick";
                bool sick = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (sick)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Sick")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Complementary";
                bool complementary = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (complementary)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Complementary")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Covid 19";
                bool covid19 = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (covid19)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Covid 19")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                // Loaded TypeName values come from the type switch, so "Other" matches only when
                // the server sends that exact type text.
                condition = c => c.TypeName == "Other";
                bool other = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (other)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Other")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Maternal leave";
                bool maternal = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (maternal)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Maternal leave")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Paternal leave";
                bool paternal = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (paternal)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Paternal leave")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Adoption leave";
                bool adoption = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (adoption)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Adoption leave")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                condition = c => c.TypeName == "Loss prenatal leave";
                bool prenatal = ApplicationRestrictions.FiltersTypeLeaves.Exists(condition);
                if (prenatal)
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            if (filter.TypeName == "Loss prenatal leave")
                                filterByType.Add(filter);
                        }

                        if (filterByType.Count > 0)
                        {
                            leavestoFilter = filterByType;
                            filterByType = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                // As in the status step, the result is captured only when some type was chosen,
                // and it already includes any status narrowing.
                if (vacation || sick || complementary || covid19 || other || maternal || paternal || adoption || prenatal)
                    filteredLeaves = leavestoFilter;
                #endregion
                #region Filters By Dates
                // An unset filter date is the DateTime default; both ends must be set for date
                // filtering to run.
                if (BeginDateToFilter != new DateTime() && EndDateToFilter != new DateTime())
                {
                    if (leavestoFilter.Count > 0)
                    {
                        foreach (Models.HRM.Leaves.LeaveToDisplay filter in leavestoFilter)
                        {
                            // A leave must lie wholly inside the range. Dates are parsed with the
                            // same invariant MM/dd/yyyy format used during load.
                            if (DateTime.ParseExact(filter.Lapse.Split(' ')[0], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) >= BeginDateToFilter && DateTime.ParseExact(filter.Lapse.Split(' ')[2], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) <= EndDateToFilter)
                                filterForDates.Add(filter);
                        }

                        if (filterForDates.Count > 0)
                        {
                            leavestoFilter = filterForDates;
                            filterForDates = new List<Models.HRM.Leaves.LeaveToDisplay>();
                        }
                    }
                }

                // Set whenever both dates are set, so with dates given the result is the
                // date-narrowed list, or the status- and type-narrowed list when no leave fell
                // inside the range.
                if (BeginDateToFilter != new DateTime() && EndDateToFilter != new DateTime())
                    filteredLeaves = leavestoFilter;
                #endregion

                // When no filter was set or nothing survived, the unfiltered list is kept and
                // published unchanged.
                if (filteredLeaves.Count > 0)
                    leavesFromDB = new ObservableCollection<Models.HRM.Leaves.LeaveToDisplay>(filteredLeaves);
            }
            // The published collection is the same object stored in leavesFromDB, so a later
            // FilterLeaves call starts from it; when leavesFromDB is null, null is published.
            ApplicationRestrictions.SearchLeavesResult = leavesFromDB;
            // Persists the published list so it can be read back from preferences under this key.
            Preferences.Set("LeavesResultOfSearch", JsonConvert.SerializeObject(leavesFromDB));
        }
    }
}

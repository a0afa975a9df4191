/*
 * Loads and shows a leave summary for the current year, for the signed-in employee or for a
 * subordinate picked from a list. OnAppearing resolves the employee, builds the subordinate list
 * through CheckIfUserHaveChilds, then calls LoadInfo. LoadInfo fetches the leave-type enumeration,
 * the yearly summary and the individual leave entries, then hands off to DisplayInfo, which builds
 * one card for each of four recognised type names. For each card, GetEnjoyedDays and
 * GetEnjoyingDays add hours to that type's HourTaken_ field, which GetRemainingDays then reads, so
 * the three must run in that order. LoadInfo clears those fields before each reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.Models;
using GEOS.Services;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Rg.Plugins.Popup.Services;
using GEOS.Models.HRM.Leaves;
using GEOS.Models.HRM.Leaves.Summary;

namespace GEOS.ViewModels.HRM.Leaves.Summary
{
    public class LeavesSummaryViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and used for every fetch in this view model.
        /// </summary>
        private APIServices api;
        /// <summary>
        /// Besides holding the yearly summary, its null state tells OnAppearing whether a load is
        /// still needed; LoadInfo sets it to null first, so a failed load leaves it null and the
        /// next appearance tries again.
        /// </summary>
        LeavesSummaryResponse LeavesSummaryResponse;
        /// <summary>
        /// Individual leave entries for the whole current year; GetEnjoyedDays and GetEnjoyingDays
        /// split them into past and upcoming by start date.
        /// </summary>
        LeavesResponse LeavesResponse;
        /// <summary>
        /// Leave-type enumeration, fetched on the first LoadInfo and reused afterwards;
        /// GetLeaveTypeColor reads each card's colour from it.
        /// </summary>
        EnumeratedResponse LeaveTypes;
        #region Attributes

        /// <summary>
        /// Besides showing the content, this flag decides whether a ChildSelected change starts a
        /// reload and whether LoadInfo must show its own loading dialog.
        /// </summary>
        private bool _isVisible = false;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// Hours taken per leave type, counted in 8-hour days. GetEnjoyedDays and GetEnjoyingDays
        /// add to these, and GetRemainingDays subtracts them from the allowance. LoadInfo resets
        /// them to 0, so totals from one employee never carry over to the next.
        /// </summary>
        double HourTaken_holidays = 0;
        double HourTaken_sick = 0;
        double HourTaken_medicalConsultation = 0;
        double HourTaken_compensatory = 0;

        /// <summary>
        /// One entry for each recognised leave type in the summary; DisplayInfo clears it and fills
        /// it again on every load.
        /// </summary>
        private ObservableCollection<LeaveSummaryToDisplay> _leavesSummaryToDisplay;

        public ObservableCollection<LeaveSummaryToDisplay> LeavesSummaryToDisplay
        {
            get { return _leavesSummaryToDisplay; }
            set { SetProperty(ref _leavesSummaryToDisplay, value); }
        }

        #endregion

        #region BossInfo

        /// <summary>
        /// When filled by CheckIfUserHaveChilds, the signed-in user comes first and each
        /// subordinate follows.
        /// </summary>
        private ObservableCollection<EnumeratedItem> _childsList;

        public ObservableCollection<EnumeratedItem> ChildsList
        {
            get { return _childsList; }
            set { SetProperty(ref _childsList, value); }
        }


        private EnumeratedItem _childSelected;

        public EnumeratedItem ChildSelected
        {
            get { return _childSelected; }
            set
            {
                // Picking a different person in the list reloads the summary for that person's Id.
                SetProperty(ref _childSelected, value);

                // IsVisible is false while OnAppearing builds the list, so the first selection
                // made there starts no load; OnAppearing calls LoadInfo itself afterwards.
                if (value != null && this.IsVisible)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await LoadInfo();
                    });
                }
            }
        }

        private bool _isChildSectionVisible;
        /// <summary>
        /// Determines when child section should be visible or not
        /// </summary>
        public bool IsChildSectionVisible
        {
            get { return _isChildSectionVisible; }
            set { SetProperty(ref _isChildSectionVisible, value); }
        }


        #endregion

        /// <summary>
        /// The display collection is created here once, so DisplayInfo only clears and refills it
        /// and never replaces it.
        /// </summary>
        public LeavesSummaryViewModel()
        {
            this.api = new APIServices();

            LeavesSummaryToDisplay = new ObservableCollection<LeaveSummaryToDisplay>();
        }

        /// <summary>
        /// Runs the full load only while no summary is held; later appearances just close the
        /// loading dialog that was opened.
        /// </summary>
        public async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Yields briefly so the loading dialog can appear before the work starts.
            await Task.Delay(50);

            // When impersonation is on, the stored user name is prefixed with a localised label
            // for display.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (LeavesSummaryResponse == null)
            {
                IsVisible = false;
                // The employee Id must be resolved first, because both the subordinate list and
                // the fetch in LoadInfo use IDEmployee.
                await GetIDEmployee();

                await CheckIfUserHaveChilds();

                await LoadInfo();
            }
            else
            {
                // Nothing is reloaded here, so the dialog opened above must be closed.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Check if the user has childs and if so, fetchs
        /// </summary>
        private async Task CheckIfUserHaveChilds()
        {
            // Subordinates are looked up by the job code kept in secure storage; a null or empty
            // result hides the selector and leaves ChildSelected null.
            List<ListActive> Childs = await CommonFunctions.GetChildrens_byJD(api, await SecureStorage.GetAsync("JobCode"));
            if (Childs != null && Childs.Count > 0)
            {
                ObservableCollection<EnumeratedItem> temp = new ObservableCollection<EnumeratedItem>();
                // The signed-in user is added as the first entry so they can switch back to their
                // own summary.
                temp.Add(new EnumeratedItem()
                {
                    Id = IDEmployee,
                    Namel18N = await SecureStorage.GetAsync("NameUser"),
                    ImageURL = new UriImageSource()
                    {
                        Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + await SecureStorage.GetAsync("UserCode") + ".png"),
                        CacheValidity = TimeSpan.FromHours(0.5),
                        CachingEnabled = true
                    }
                }); ;
                ChildsList = temp;

                // A subordinate with no DisplayName is listed by first and last name; each photo
                // is cached for half an hour.
                foreach (ListActive Item in Childs)
                {
                    ChildsList.Add(new EnumeratedItem()
                    {
                        Id = Item.Id,
                        Namel18N = string.IsNullOrEmpty(Item.DisplayName) ? Item.FirstName + " " + Item.LastName : Item.DisplayName,
                        ImageURL = new UriImageSource()
                        {
                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + Item.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true
                        }
                    });
                }

                // Selects the user's own entry by default, so the first load shows their own
                // summary.
                ChildSelected = ChildsList.FirstOrDefault(c => c.Id == IDEmployee);

                // This is always true at this point, since the list holds at least the user and
                // one subordinate.
                IsChildSectionVisible = ChildsList.Count > 0;
            }
            else
            {
                // Without subordinates ChildSelected stays null, and LoadInfo falls back to
                // IDEmployee.
                IsChildSectionVisible = false;
            }
        }

        /// <summary>
        /// Load the Leaves Summary
        /// </summary>
        /// <returns></returns>
        private async Task LoadInfo()
        {
            // On the first load OnAppearing has already opened the dialog and hidden the content;
            // a reload from ChildSelected has to do both here.
            if (IsVisible)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                IsVisible = false;
            }

            // Cleared before fetching, so a failed fetch leaves it null and the finally block
            // shows nothing stale.
            LeavesSummaryResponse = null;

            // These are reset before DisplayInfo runs, because the enjoyed and enjoying
            // calculations add to them and do not assign them.
            HourTaken_holidays = 0;
            HourTaken_sick = 0;
            HourTaken_medicalConsultation = 0;
            HourTaken_compensatory = 0;

            try
            {
                // The enumeration is fetched on the first load only.
                if (LeaveTypes == null)
                {
                    LeaveTypes = await api.GetEnumerated(32);
                }

                int idToFetch;
                // Falls back to the signed-in employee when no one is selected, for example when
                // the user has no subordinates.
                if (ChildSelected == null) //returns selected employee if the selected child is null.
                {
                    idToFetch = IDEmployee;
                }
                else
                {
                    idToFetch = ChildSelected.Id;
                }

                // Fetches the summary for the current calendar year only.
                LeavesSummaryResponse leavesSummaryResponse = await api.FetchLeavesSummary(DateTime.Now.Year.ToString(), null, idToFetch);
                LeavesSummaryResponse = leavesSummaryResponse;

                // Fetches leave entries dated from 1 January to 31 December of the current year,
                // so the enjoyed and enjoying totals cover that year.
                LeavesResponse leavesResponse = await api.GetLeavesEmployee(idToFetch, $"{DateTime.Now.Year}-01-01", $"{DateTime.Now.Year}-12-31");
                LeavesResponse = leavesResponse;
            }
            catch (Exception ex)
            {
                // Any failure in the fetches shows the no-connection popup, logs the error, then
                // navigates back one page; the finally block still runs and closes the loading
                // dialog.
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {

                // Cards are built only when all three data sets are present; if DisplayInfo fails,
                // IsVisible stays false and the content remains hidden.
                if (LeavesSummaryResponse != null && LeavesResponse != null && LeaveTypes != null)
                {
                    if (await DisplayInfo())
                        IsVisible = true;
                }

                // Waits briefly before closing the loading dialog.
                await Task.Delay(100);

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Display the correct info
        /// </summary>
        /// <returns></returns>
        private async Task<bool> DisplayInfo()
        {
            try
            {
                // Clears the cards of the previous employee before any new ones are added.
                LeavesSummaryToDisplay.Clear();
                // Only the first entry of the summary's Leaves list is read; a missing entry
                // throws and ends in the catch below.
                foreach (LeaveSummaryTypes type in LeavesSummaryResponse.Leaves[0].Types)
                {
                    #region Holiday
                    // Type names are matched exactly against four fixed strings; any other type in
                    // the summary gets no card.
                    if (type.Name.Equals("Holiday"))
                    {
                        LeaveSummaryToDisplay holiday = new LeaveSummaryToDisplay
                        {
                            Title = AppResources.Holidays,
                            TypeHtmlColor = GetLeaveTypeColor(type.Name),
                            LeftColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Backlog", TotalDays = type.Backlog.Days, TotalHours = type.Backlog.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Backlog.Days, type.Backlog.Hours) } },
                            RightColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Regular", TotalDays = type.Regular.Days, TotalHours = type.Regular.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Regular.Days, type.Regular.Hours) } }
                        };

                        #region Add to column
                        foreach (var item in type.Additional)
                        {
                            // The strings are compared as text, so an entry is skipped only when
                            // Days is exactly "0" and Hours is exactly "0".
                            if (!item.Days.Equals("0") || !item.Hours.Equals("0"))
                            {
                                // Extra entries alternate between the columns, starting on the
                                // left. Starting from Backlog and Regular (1 and 1), the first
                                // goes left (2 and 1), the second right (2 and 2), the third left
                                // again.
                                if (holiday.LeftColumn_SummaryInfo.Count == holiday.RightColumn_SummaryInfo.Count)
                                {
                                    holiday.LeftColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                                else
                                {
                                    holiday.RightColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                            }
                        }
                        #endregion

                        #region Calculate Total

                        // Sums all rows of both columns. Hours were stored with a dot, so the
                        // invariant-culture parse succeeds; a non-numeric value throws and ends in
                        // the catch below.
                        int totalDays = 0;
                        double totalHours = 0;

                        foreach (var item in holiday.LeftColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        foreach (var item in holiday.RightColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        // totalHours.ToString() uses the current culture and may give a comma;
                        // CalculateTotalTime turns it back into a dot before parsing.
                        holiday.Total = CalculateTotalTime(totalDays.ToString(), totalHours.ToString());
                        #endregion

                        //Enjoyed, enjoying and remaining
                        holiday.Enjoyed = GetEnjoyedDays(type.Name);
                        holiday.Enjoying = GetEnjoyingDays(type.Name);
                        // GetRemainingDays reads HourTaken_holidays after GetEnjoyedDays and
                        // GetEnjoyingDays have both added to it, so these three calls must keep
                        // this order.
                        holiday.Remaining = GetRemainingDays(HourTaken_holidays, totalDays, totalHours);
                        // Red when the hours already taken exceed the allowance counted at 8 hours
                        // a day. Example: 22 days and 4 hours give 180 hours; with 190 taken the
                        // result is −10, so red.
                        holiday.RemainingColor = (totalDays * 8 + totalHours - HourTaken_holidays) < 0 ? Color.Red : Color.Green;

                        LeavesSummaryToDisplay.Add(holiday);
                    }
                    #endregion

                    #region Sick
                    // Built the same way as the holiday card, but uses HourTaken_sick.
                    if (type.Name.Equals("Sick"))
                    {
                        LeaveSummaryToDisplay sick = new LeaveSummaryToDisplay
                        {
                            Title = AppResources.Sick,
                            TypeHtmlColor = GetLeaveTypeColor(type.Name),
                            LeftColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Backlog", TotalDays = type.Backlog.Days, TotalHours = type.Backlog.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Backlog.Days, type.Backlog.Hours) } },
                            RightColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Regular", TotalDays = type.Regular.Days, TotalHours = type.Regular.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Regular.Days, type.Regular.Hours) } }
                        };

                        #region Add to column
                        foreach (var item in type.Additional)
                        {
                            if (!item.Days.Equals("0") || !item.Hours.Equals("0"))
                            {
                                if (sick.LeftColumn_SummaryInfo.Count == sick.RightColumn_SummaryInfo.Count)
                                {
                                    sick.LeftColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                                else
                                {
                                    sick.RightColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                            }
                        }
                        #endregion

                        #region Calculate Total

                        int totalDays = 0;
                        double totalHours = 0;

                        foreach (var item in sick.LeftColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        foreach (var item in sick.RightColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        sick.Total = CalculateTotalTime(totalDays.ToString(), totalHours.ToString());
                        #endregion

                        //Enjoyed, enjoying and remaining
                        sick.Enjoyed = GetEnjoyedDays(type.Name);
                        sick.Enjoying = GetEnjoyingDays(type.Name);
                        // As with holidays, this relies on the enjoyed and enjoying calls above
                        // having already added to HourTaken_sick.
                        sick.Remaining = GetRemainingDays(HourTaken_sick, totalDays, totalHours);
                        sick.RemainingColor = (totalDays * 8 + totalHours - HourTaken_sick) < 0 ? Color.Red : Color.Green;

                        LeavesSummaryToDisplay.Add(sick);
                    }
                    #endregion

                    #region Medical consultation
                    // Built the same way as the holiday card, but uses
                    // HourTaken_medicalConsultation.
                    if (type.Name.Equals("Medical consultation"))
                    {
                        LeaveSummaryToDisplay medical = new LeaveSummaryToDisplay
                        {
                            Title = AppResources.Medical,
                            TypeHtmlColor = GetLeaveTypeColor(type.Name),
                            LeftColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Backlog", TotalDays = type.Backlog.Days, TotalHours = type.Backlog.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Backlog.Days, type.Backlog.Hours) } },
                            RightColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Regular", TotalDays = type.Regular.Days, TotalHours = type.Regular.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Regular.Days, type.Regular.Hours) } }
                        };

                        #region Add to column
                        foreach (var item in type.Additional)
                        {
                            if (!item.Days.Equals("0") || !item.Hours.Equals("0"))
                            {
                                if (medical.LeftColumn_SummaryInfo.Count == medical.RightColumn_SummaryInfo.Count)
                                {
                                    medical.LeftColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                                else
                                {
                                    medical.RightColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                            }
                        }
                        #endregion

                        #region Calculate Total

                        int totalDays = 0;
                        double totalHours = 0;

                        foreach (var item in medical.LeftColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        foreach (var item in medical.RightColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        medical.Total = CalculateTotalTime(totalDays.ToString(), totalHours.ToString());
                        #endregion

                        //Enjoyed, enjoying and remaining
                        medical.Enjoyed = GetEnjoyedDays(type.Name);
                        medical.Enjoying = GetEnjoyingDays(type.Name);
                        medical.Remaining = GetRemainingDays(HourTaken_medicalConsultation, totalDays, totalHours);
                        medical.RemainingColor = (totalDays * 8 + totalHours - HourTaken_medicalConsultation) < 0 ? Color.Red : Color.Green;

                        LeavesSummaryToDisplay.Add(medical);
                    }
                    #endregion

                    #region Compensatory
                    // Built the same way as the holiday card, but uses HourTaken_compensatory.
                    if (type.Name.Equals("Compensatory"))
                    {
                        LeaveSummaryToDisplay compensatory = new LeaveSummaryToDisplay
                        {
                            Title = AppResources.Compensatory,
                            TypeHtmlColor = GetLeaveTypeColor(type.Name),
                            LeftColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Backlog", TotalDays = type.Backlog.Days, TotalHours = type.Backlog.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Backlog.Days, type.Backlog.Hours) } },
                            RightColumn_SummaryInfo = new List<LeaveSummaryInfoToDisplay> { new LeaveSummaryInfoToDisplay { Type = "Regular", TotalDays = type.Regular.Days, TotalHours = type.Regular.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(type.Regular.Days, type.Regular.Hours) } }
                        };

                        #region Add to column
                        foreach (var item in type.Additional)
                        {
                            if (!item.Days.Equals("0") || !item.Hours.Equals("0"))
                            {
                                if (compensatory.LeftColumn_SummaryInfo.Count == compensatory.RightColumn_SummaryInfo.Count)
                                {
                                    compensatory.LeftColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                                else
                                {
                                    compensatory.RightColumn_SummaryInfo.Add(new LeaveSummaryInfoToDisplay { Type = item.Name, TotalDays = item.Days, TotalHours = item.Hours.Replace(',', '.'), TotalTime = CalculateTotalTime(item.Days, item.Hours) });
                                }
                            }
                        }
                        #endregion

                        #region Calculate Total

                        int totalDays = 0;
                        double totalHours = 0;

                        foreach (var item in compensatory.LeftColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        foreach (var item in compensatory.RightColumn_SummaryInfo)
                        {
                            totalDays += int.Parse(item.TotalDays, CultureInfo.InvariantCulture);
                            totalHours += double.Parse(item.TotalHours, CultureInfo.InvariantCulture);
                        }

                        compensatory.Total = CalculateTotalTime(totalDays.ToString(), totalHours.ToString());
                        #endregion

                        //Enjoyed, enjoying and remaining
                        compensatory.Enjoyed = GetEnjoyedDays(type.Name);
                        compensatory.Enjoying = GetEnjoyingDays(type.Name);
                        compensatory.Remaining = GetRemainingDays(HourTaken_compensatory, totalDays, totalHours);
                        compensatory.RemainingColor = (totalDays * 8 + totalHours - HourTaken_compensatory) < 0 ? Color.Red : Color.Green;

                        LeavesSummaryToDisplay.Add(compensatory);
                    }
                    #endregion
                }
                // Also returns true when no type matched, which leaves the collection empty and
                // still makes the content visible.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while building the cards shows a generic error, logs it, and returns
                // false so that LoadInfo keeps the content hidden.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                return false;
            }
        }

        /// <summary>
        /// Calculate the a formated properly time, for example: can receive 17 days and 16 hours, then it will be formated correctly to 19 Days 0 Hours 0 minutes
        /// </summary>
        /// <param name="daysStr"></param>
        /// <param name="hoursStr"></param>
        /// <param name="workDayHours"></param>
        /// <returns></returns>
        public static string CalculateTotalTime(string daysStr, string hoursStr, int workDayHours = 8)
        {
            // Convert days and hours to integers
            int days = int.Parse(daysStr, CultureInfo.InvariantCulture);
            // Accepts a comma or a dot as the decimal separator.
            hoursStr = hoursStr.Replace(',', '.');
            double hoursDecimal = double.Parse(hoursStr, CultureInfo.InvariantCulture);

            // Extract hours and minutes from the hours decimal
            int hours = (int)hoursDecimal;
            // The hour fraction is cut down to whole minutes; for example, 16.5 gives 16 hours and
            // 30 minutes.
            int minutes = (int)((hoursDecimal - hours) * 60);

            // Calculate the total number of days considering working days
            if (hours >= workDayHours)
            {
                // Whole working days are moved out of the hours. For example, 17 days and 16.5
                // hours become 19 days with 0 hours left, giving "19d 30m". Negative hours never
                // reach this step, so they stay as they are.
                days = days + (hours / workDayHours);
                hours = hours % workDayHours;
            }

            // Build the result string
            string result = "";
            // Zero parts are left out and the rest are joined with spaces, for example "2d 3h" or
            // "45m"; negative parts keep their sign, so a result like "-4h -30m" is possible.
            if (days != 0)
            {
                result += $"{days}d";
            }
            if (hours != 0)
            {
                if (result.Length > 0)
                {
                    result += " ";
                }
                result += $"{hours}h";
            }
            if (minutes != 0)
            {
                if (result.Length > 0)
                {
                    result += " ";
                }
                result += $"{minutes}m";
            }

            // Returns "0" rather than an empty string when every part is zero.
            if (string.IsNullOrEmpty(result))
            {
                return "0";
            }

            return result;
        }

        /// <summary>
        /// Calculates the enjoyed hours for a given leave type.
        /// </summary>
        /// <param name="type">The leave type.</param>
        /// <param name="workDayHours">The number of work hours in a day.</param>
        /// <returns>Total value in a formated way.</returns>
        private string GetEnjoyedDays(string type, int workDayHours = 8)
        {
            // Counts leaves of this type that start before today at midnight. A leave that has
            // started is counted in full, even if it ends later.
            int totalDays = 0;
            double totalHours = 0;

            DateTime currentDate = DateTime.Today;

            foreach (var item in LeavesResponse.Leaves)
            {
                // Check if the leave type matches
                if (item.Type?.Name == type)
                {
                    string startDateStr = item.StartDate + " " + item.StartTime;
                    string endDateStr = item.EndDate + " " + item.EndTime;

                    // Start and end must be in "yyyy-MM-dd HH:mm" format; any other format throws,
                    // and the exception is caught by DisplayInfo.
                    DateTime startDate = DateTime.ParseExact(startDateStr, "yyyy-MM-dd HH:mm", null);
                    DateTime endDate = DateTime.ParseExact(endDateStr, "yyyy-MM-dd HH:mm", null);

                    // Check if the leave is in the past (before the current date)
                    if (startDate < currentDate)
                    {

                        // All-day leaves count whole days, rounded up. For example, 08:00 on one
                        // day to 17:00 two days later is 2.375 days, which counts as 3.
                        if (item.AllDayEvent)
                        {
                            totalDays += (int)Math.Ceiling((endDate - startDate).TotalDays);
                        }
                        else
                        {
                            // Leaves shorter than a day add their exact hours, which are turned
                            // into 8-hour days after the loop.
                            double hours = (endDate - startDate).TotalHours;
                            totalHours += hours;
                        }
                    }
                }
            }

            // Add days to total days
            totalDays += (int)(totalHours / workDayHours);

            // Calculate remaining hours
            double remainingHours = totalHours % workDayHours;

            // Calculate the hourTaken and adds it to the corresponding value based on the permission type
            double hourTaken = (totalDays * workDayHours) + remainingHours;
            // Adds to the total for this type. For example, 3 all-day days plus 10 hours give 4
            // days and 2 hours, so 34 hours are added. Unknown type names add nothing.
            switch (type)
            {
                case "Holiday":
                    HourTaken_holidays += hourTaken;
                    break;
                case "Sick":
                    HourTaken_sick += hourTaken;
                    break;
                case "Medical consultation":
                    HourTaken_medicalConsultation += hourTaken;
                    break;
                case "Compensatory":
                    HourTaken_compensatory += hourTaken;
                    break;
            }

            // The hours left over are always below 8, so CalculateTotalTime only needs to format
            // them.
            return CalculateTotalTime(totalDays.ToString(), remainingHours.ToString());
        }
        /// <summary>
        /// Calculates the remaining enjoyed hours for a given leave type.
        /// </summary>
        /// <param name="type">The leave type.</param>
        /// <param name="workDayHours">The number of work hours in a day.</param>
        /// <returns>Total value in a formated way.</returns>
        private string GetEnjoyingDays(string type, int workDayHours = 8)
        {
            // Mirrors GetEnjoyedDays, but counts leaves of this type that start from today at
            // midnight up to 31 December of the current year at 00:00, using the same all-day
            // rounding and 8-hour day.
            int totalDays = 0;
            double totalHours = 0;

            DateTime currentDate = DateTime.Today;

            foreach (var item in LeavesResponse.Leaves)
            {
                // Check if the leave type matches
                if (item.Type?.Name == type)
                {
                    string startDateStr = item.StartDate + " " + item.StartTime;
                    string endDateStr = item.EndDate + " " + item.EndTime;

                    DateTime startDate = DateTime.ParseExact(startDateStr, "yyyy-MM-dd HH:mm", null);
                    DateTime endDate = DateTime.ParseExact(endDateStr, "yyyy-MM-dd HH:mm", null);

                    // Check if the leave is in the future (after the current date)
                    if (startDate >= currentDate)
                    {
                        // Check if the permission was made in the current year
                        if (startDate <= new DateTime(DateTime.Now.Year, 12, 31))
                        {
                            // Check if the leave is all-day
                            if (item.AllDayEvent)
                            {
                                // Rounded up to whole days, just as in GetEnjoyedDays.
                                totalDays += (int)Math.Ceiling((endDate - startDate).TotalDays);
                            }
                            // Check if the leave is more than a day
                            else
                            {
                                double hours = (endDate - startDate).TotalHours;
                                totalHours += hours;
                            }
                        }
                    }
                }
            }

            // Add days to total days
            totalDays += (int)(totalHours / workDayHours);

            // Calculate remaining hours
            double remainingHours = totalHours % workDayHours;

            // Calculate the hourTaken and adds it to the corresponding value based on the permission type
            double hourTaken = (totalDays * workDayHours) + remainingHours;
            // Adds to the same field as GetEnjoyedDays, so the field ends up holding past and
            // upcoming hours together.
            switch (type)
            {
                case "Holiday":
                    HourTaken_holidays += hourTaken;
                    break;
                case "Sick":
                    HourTaken_sick += hourTaken;
                    break;
                case "Medical consultation":
                    HourTaken_medicalConsultation += hourTaken;
                    break;
                case "Compensatory":
                    HourTaken_compensatory += hourTaken;
                    break;
            }

            // Returns the upcoming time in the same format as the enjoyed figure.
            return CalculateTotalTime(totalDays.ToString(), remainingHours.ToString());
        }

        /// <summary>
        /// Calcula os dias que faltam gozar
        /// </summary>
        private string GetRemainingDays(double hoursTaken, int totalDays, double totalHours, int workDayHours = 8)
        {
            // Calculate total hours
            double totalTime = (totalDays * workDayHours) + totalHours - hoursTaken;

            // Convert total hours to working days
            int workingDays = (int)totalTime / workDayHours;

            // Calculate remaining hours
            double remainingHours = totalTime % workDayHours;

            // Remaining hours are the allowance minus the hours taken. The cast truncates the
            // total before it is divided by 8, and the remainder keeps its fraction. Example: 22
            // days, 4 hours and 34 hours taken give 146 hours, which is 18 days and 2 hours, shown
            // as "18d 2h". A total of −4.5 hours gives 0 days and −4.5 hours, shown as "-4h -30m".
            return CalculateTotalTime(workingDays.ToString(), remainingHours.ToString());
        }

        /// <summary>
        /// Gets the color of the leave type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private string GetLeaveTypeColor(string typeName)
        {
            // Returns an empty string when no value matches the type name.
            string color = "";
            // Only the first group of the enumeration is searched, and names must match exactly.
            foreach (Value item in LeaveTypes.Enumerated[0].Values)
            {
                if (item.Name.Equals(typeName))
                {
                    color = item.HtmlColor;
                    break;
                }
            }
            // The first matching value's colour is returned.
            return color;
        }
    }
}

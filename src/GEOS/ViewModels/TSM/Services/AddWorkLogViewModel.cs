/*
 * Collects a date plus a start and an end time, shows the worked time as they change, and posts
 * them as a work log for the service given by the Code and Plant query values. The HourIn and
 * HourOut setters check each other and keep ErrorHours and TotalTime in step. PerformSaveButton
 * builds the start and end strings from SelectedDate plus each time. After a successful post, the
 * log with the id from the response is sent under "AddWorkLog_Services" and the page navigates
 * back.
 */
using GEOS.Models.TSM.Orders;
using GEOS.Services;
using GEOS.Resources;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.Views;
using Rg.Plugins.Popup.Services;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;

namespace GEOS.ViewModels.TSM.Services
{
    [QueryProperty(nameof(Plant), nameof(Plant))]
    [QueryProperty(nameof(Code), nameof(Code))]
    public class AddWorkLogViewModel : BaseViewModel
    {
        private string _plant;
        public string Plant
        {
            get => _plant;
            set
            {
                SetProperty(ref _plant, value);
            }
        }

        private string _code;
        public string Code
        {
            get => _code;
            set
            {
                SetProperty(ref _code, value);
            }
        }

        /// <summary>
        /// The short date pattern of the current culture, read once in the constructor.
        /// </summary>
        public string FormatDate { get; set; }

        APIServices api;

        public AddWorkLogViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();

            // Starts on the current date and time, with TotalTime "-" until both hours are set.
            SelectedDate = DateTime.Now;
            TotalTime = "-";
        }

        public async Task OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            await GetUserID();
        }

        private DateTime _selectedDate;
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
            }
        }

        private DateTime _hourIn;
        public DateTime HourIn
        {
            get => _hourIn;
            set
            {
                SetProperty(ref _hourIn, value);

                // A default DateTime counts as not yet set, so the check runs only once both hours
                // have a value. A start after the end sets ErrorHours, which resets TotalTime to
                // "-"; otherwise the error is cleared and TotalTime is recomputed. The comparison
                // uses the full DateTime values, dates included.
                if (value != new DateTime())
                {
                    if (HourOut != new DateTime())
                    {
                        if (value > HourOut)
                        {
                            ErrorHours = true;
                        }
                        else
                        {
                            if (ErrorHours)
                            {
                                ErrorHours = false;
                            }
                            TotalTime = CalculateDiffBetweenTime();
                        }
                    }
                }
            }
        }

        private DateTime _hourOut;
        public DateTime HourOut
        {
            get => _hourOut;
            set
            {
                SetProperty(ref _hourOut, value);

                // Mirrors the HourIn check and runs when the end time changes.
                if (value != new DateTime())
                {
                    if (HourIn != new DateTime())
                    {
                        if (HourIn > value)
                        {
                            ErrorHours = true;
                        }
                        else
                        {
                            if (ErrorHours)
                            {
                                ErrorHours = false;
                            }
                            TotalTime = CalculateDiffBetweenTime();
                        }
                    }
                }
            }
        }


        private bool _errorHours;
        public bool ErrorHours
        {
            get => _errorHours;
            set
            {
                SetProperty(ref _errorHours, value);

                // Setting the error always blanks TotalTime. Clearing it leaves TotalTime for the
                // hour setters to recompute.
                if (value)
                {
                    TotalTime = "-";
                }
            }
        }

        private string _totalTime;
        public string TotalTime
        {
            get => _totalTime;
            set
            {
                SetProperty(ref _totalTime, value);
            }
        }

        private ICommand saveButton;
        public ICommand SaveButton => saveButton ??
            (saveButton = new Command(PerformSaveButton));

        private async void PerformSaveButton()
        {
            // Returns at once while busy. With ErrorHours set it returns without any message.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (!ErrorHours)
            {
                // Equal hours, or both still unset, fail this test and only show the
                // EnterStartAndStopTimes alert.
                if (HourIn < HourOut)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Saving);
                    await Task.Delay(100);

                    WorklogPost_Response response = null;

                    // Both strings take the day from SelectedDate and only the time of day from
                    // HourIn or HourOut, in invariant culture. A start of 08:30 becomes
                    // SelectedDate's day in yyyy-MM-dd form followed by 08:30:00.
                    var workLog = new WorkLogToPost { user_id = UserID, start_time = SelectedDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " " + HourIn.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), end_time = SelectedDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " " + HourOut.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) };

                    try
                    {
                        response = await api.PostNewWorkLogInService_TSM(Code, Plant, workLog);
                    }
                    catch (Exception ex)
                    {
                        var pop = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(pop);

                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();

                        // Only a response with success set and a Times object counts as saved. A
                        // request that threw leaves response null, so the popup from the catch
                        // block is the only feedback.
                        if (response != null && response.success && response.Times != null)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.NewWorkLogSuccess, AppResources.Ok);

                            // Sets the shared TSM_ServicesList_NeedRefresh flag for other pages to
                            // read.
                            Preferences.Set("TSM_ServicesList_NeedRefresh", true);

                            UserDialogs.Instance.ShowLoading(AppResources.Loading);
                            await Task.Delay(200);

                            // The id from the response is copied onto the posted object before it
                            // is sent under "AddWorkLog_Services".
                            workLog.IdWorklog_ReceivedAfterPost = response.Times.Id;
                            MessagingCenter.Send(workLog, "AddWorkLog_Services");
                            await Shell.Current.GoToAsync("..");
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.EnterStartAndStopTimes, AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Returns HourOut minus HourIn, formatted by TimeSpanToString; 08:30 to 12:15 gives a span
        /// of 3 h 45 min. The setters call it only when the start is not after the end, so the span
        /// they pass is never negative.
        /// </summary>
        public string CalculateDiffBetweenTime()
        {
            TimeSpan TotalWorked = HourOut.Subtract(HourIn);

            return TimeSpanToString(TotalWorked);
        }
    }
}

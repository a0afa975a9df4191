/*
 * Shows the work logs of one job as a bindable list with a combined total time, and keeps that
 * list current while the view is alive. The constructor takes the raw WorkLog_FindService list and
 * projects each entry into a WorkLogToDisplay row. It then binds the view to itself and subscribes
 * to two MessagingCenter messages, one that appends a posted log and one that removes a log by id.
 * Both the raw list and the displayed collection are changed together, and the total is recomputed
 * from the raw list after each change. Tapping a row opens an edit page, and a button opens an add
 * page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GEOS.Models.TSM.Orders;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Resources;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using GEOS.ViewModels.Common;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_WorkLog : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound to row taps and runs PerformWorkLogTapped with the tapped row.
        /// </summary>
        public Command<WorkLogToDisplay> WorkLogTapped { get; }

        /// <summary>
        /// Used for the busy check and for formatting time spans into text.
        /// </summary>
        BaseViewModel BaseViewModel;
        String Plant;
        String Code;
        /// <summary>
        /// UserFullName and UserCode stay empty until the first AddWorkLog call reads them from
        /// SecureStorage. After that they are reused.
        /// </summary>
        String UserFullName;
        String UserCode;
        /// <summary>
        /// Compared with a row's UserId so that only the current user's logs can be opened for
        /// editing.
        /// </summary>
        int UserId;
        /// <summary>
        /// Holds the list reference passed to the constructor, so adding and removing here also
        /// changes the caller's list. The totals are computed from this list, not from the display
        /// rows.
        /// </summary>
        List<WorkLog_FindService> WorkLogs;

        bool _visible_HaveWorkLogs;
        bool _visible_NoWorkLogs;
        ObservableCollection<WorkLogToDisplay> _workLogToDisplay;
        string _totalTime;

        #region constructor

        public View_Job_WorkLog(String plant, int userID, String code, List<WorkLog_FindService> workLogs)
        {
            InitializeComponent();

            // Baseview model
            BaseViewModel = new BaseViewModel();

            Plant = plant;
            Code = code;
            UserId = userID;

            WorkLogTapped = new Command<WorkLogToDisplay>(PerformWorkLogTapped);

            WorkLogs = workLogs;
            if (WorkLogs.Count > 0)
            {
                // At construction the backing field has not been assigned yet, so this branch
                // loads the rows.
                if(WorkLogToDisplay == null || WorkLogToDisplay.Count == 0)
                {
                    LoadWorkLogsToDisplay();
                }

                Visible_HaveWorkLogs = true;
            }
            else
            {
                // An empty collection is set so the bound list has something to show and
                // AddWorkLog can call Add on it later.
                WorkLogToDisplay = new ObservableCollection<WorkLogToDisplay>();
                Visible_HaveWorkLogs = false;
            }

            // The XAML bindings resolve against this view's own properties, such as
            // WorkLogToDisplay, TotalTime and the two visibility flags.
            BindingContext = this;

            // The view registers itself as the subscriber. Each message carries a WorkLogToPost
            // that is turned into a new row.
            MessagingCenter.Subscribe<WorkLogToPost>(this, "AddWorkLog_Services", async (s) =>
            {
                await AddWorkLog(s);
            });

            // The payload is the work log id as a string. RemoveWorkLog parses it.
            MessagingCenter.Subscribe<String>(this, "RemoveWorklog_Services", (id) =>
            {
                RemoveWorkLog(id);
            });
        }

        #endregion

        #region methods

        /// <summary>
        /// Replaces the display collection instead of clearing it, which fires a single
        /// WorkLogToDisplay change for the binding. Times use the exact pattern yyyy-MM-dd
        /// HH:mm:ss, and a missing value is shown as "-". If a log has no creator, the row gets an
        /// empty name, user id 0 and no photo.
        /// </summary>
        void LoadWorkLogsToDisplay()
        {
            // Clear the WorkLogTODisplay, in case it has more information
            WorkLogToDisplay = new ObservableCollection<WorkLogToDisplay>();

            // Read worklogs and add it to WorkLogToDisplay
            foreach (WorkLog_FindService log in WorkLogs)
            {
                WorkLogToDisplay.Add(
                    new WorkLogToDisplay()
                    {
                        Id = log.Id,
                        EmployeeName = log.Creator != null ? log.Creator.FullName : "",
                        UserId = log.Creator != null ? log.Creator.Id : 0,
                        TimeIn = string.IsNullOrEmpty(log.StartTime) ? "-" : DateTime.ParseExact(log.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                        TimeOut = string.IsNullOrEmpty(log.EndTime) ? "-" : DateTime.ParseExact(log.EndTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                        TotalTime = CalculateDiffBetweenTime(log),
                        DateToDisplay = string.IsNullOrEmpty(log.StartTime) ? "-" : DateTime.ParseExact(log.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortDateString(),
                        EmployeePhoto = (log.Creator != null) ? 
                        new UriImageSource
                        {
                            Uri = new Uri("https://api.teltarex.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + log.Creator.LinkedEmployee.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = false,
                        } : null
                    }
               );

            }

            // Calculate Total time
            CalculateTotalTime();
        }

        /// <summary>
        /// Appends a log that has just been posted, using the id returned by the post. The creator
        /// is rebuilt from the posted user id and the cached user name and code. The display row is
        /// built with the same formatting as LoadWorkLogsToDisplay.
        /// </summary>
        async Task AddWorkLog(WorkLogToPost workLog)
        {
            // Setting Visible_HaveWorkLogs to true also clears Visible_NoWorkLogs, which switches
            // the view from its empty state to the list.
            if (Visible_NoWorkLogs)
            {
                Visible_HaveWorkLogs = true;
            }

            // A time string that does not match the expected pattern makes ParseExact throw. That
            // error is reported to App Center and shown to the user as an alert.
            try
            {
                // Read UserName
                if (string.IsNullOrEmpty(UserCode))
                {
                    UserCode = await SecureStorage.GetAsync("UserCode");
                }

                if (string.IsNullOrEmpty(UserFullName))
                {
                    UserFullName = await SecureStorage.GetAsync("NameUser");
                }

                WorkLog_FindService NewWorkLog = new WorkLog_FindService()
                {
                    Id = workLog.IdWorklog_ReceivedAfterPost,
                    StartTime = workLog.start_time,
                    EndTime = workLog.end_time,
                    Creator = new Creator_FindService() 
                    { 
                        Id = workLog.user_id,
                        FullName = UserFullName,
                        LinkedEmployee = new LinkedEmployee_FindService()
                        {
                            Code = UserCode
                        }
                    }
                };

                // Added to List WorkLogs
                WorkLogs.Add(NewWorkLog);

                // Create new WorkLogToDisplay and add it to WorkLogToDisplay List
                WorkLogToDisplay.Add(
                    new WorkLogToDisplay()
                    {
                        Id = NewWorkLog.Id,
                        EmployeeName = NewWorkLog.Creator != null ? NewWorkLog.Creator.FullName : "",
                        UserId = NewWorkLog.Creator != null ? NewWorkLog.Creator.Id : 0,
                        TimeIn = string.IsNullOrEmpty(NewWorkLog.StartTime) ? "-" : DateTime.ParseExact(NewWorkLog.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                        TimeOut = string.IsNullOrEmpty(NewWorkLog.EndTime) ? "-" : DateTime.ParseExact(NewWorkLog.EndTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                        TotalTime = CalculateDiffBetweenTime(NewWorkLog),
                        DateToDisplay = string.IsNullOrEmpty(NewWorkLog.StartTime) ? "-" : DateTime.ParseExact(NewWorkLog.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortDateString(),
                        EmployeePhoto = (NewWorkLog.Creator != null) ?
                        new UriImageSource
                        {
                            Uri = new Uri("https://api.teltarex.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + NewWorkLog.Creator.LinkedEmployee.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = false,
                        } : null
                    }
               );

                // Calculate Total time
                CalculateTotalTime();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                // Runs on success and on failure alike, so the loading indicator always gets
                // hidden once the add finishes.
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// A non-numeric id or "0" removes nothing, but the total and visibility are still
        /// refreshed and the loading indicator is still hidden. The id is removed from both lists
        /// on its own, so a match in only one list is still removed there.
        /// </summary>
        async void RemoveWorkLog(String id_string)
        {

            if (int.TryParse(id_string, out int id) && id != 0)
            {
                WorkLog_FindService log = WorkLogs.FirstOrDefault(w => w.Id == id);
                WorkLogToDisplay log_todisplay = WorkLogToDisplay.FirstOrDefault(w => w.Id == id);

                if (log != null)
                {
                    WorkLogs.Remove(log);
                }

                if (log_todisplay != null)
                {
                    WorkLogToDisplay.Remove(log_todisplay);
                }
            }

            // Calculate Total time
            if (WorkLogs.Count > 0)
            {
                // When the last log is removed, this branch is skipped, so TotalTime keeps its
                // previous text while the empty state is shown.
                CalculateTotalTime();
            }
            else
            {
                Visible_HaveWorkLogs = false;
            }

            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }

        async void PerformWorkLogTapped(WorkLogToDisplay workLog)
        {
            // Taps are handled only when GetBusyStatus returns non-zero; otherwise the tap is dropped
            // with no feedback.
            if (BaseViewModel.GetBusyStatus() == BusyStatus.Busy) { return; }

            // Rows created by other users are ignored, so only the current user's own logs open
            // for editing.
            if (workLog.UserId == UserId)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);

                // The raw WorkLog_FindService record with the same Id is serialized to JSON. It is
                // passed together with Plant as query parameters of the edit route.
                WorkLog_FindService worklogToEdit = WorkLogs.Where(w => w.Id == workLog.Id).FirstOrDefault();
                
                if (workLog != null)
                {
                    String worklogJson = JsonConvert.SerializeObject(worklogToEdit);
                    await Shell.Current.GoToAsync($"EditWorkLogPage?Worklog_json={worklogJson}&Plant={Plant}");
                }
            }
        }
        
        /// <summary>
        /// Ignored while busy. Otherwise it opens the add page with this job's Plant and Code.
        /// </summary>
        private async void ButtonNew_Clicked(object sender, EventArgs e)
        {
            if (BaseViewModel.GetBusyStatus() == BusyStatus.Busy) { return; }

            await Shell.Current.GoToAsync($"AddWorkLogPage?Plant={Plant}&Code={Code}");
        }

        //Calculate time per operation
        public String CalculateDiffBetweenTime(WorkLog_FindService log)
        {
            // Returns an empty string unless both times are present. For example, a start at
            // 08:00:00 and an end at 09:30:00 give a span of 1 h 30 min, which TimeSpanToString
            // then formats.
            if (!String.IsNullOrEmpty(log.StartTime) && !String.IsNullOrEmpty(log.EndTime))
            {
                DateTime entryTimeFormartted = DateTime.ParseExact(log.StartTime, "yyyy-MM-dd HH:mm:ss", null);
                DateTime exitTimeFormartted = DateTime.ParseExact(log.EndTime, "yyyy-MM-dd HH:mm:ss", null);
                TimeSpan ts = exitTimeFormartted.Subtract(entryTimeFormartted);
                return BaseViewModel.TimeSpanToString(ts);
            }
            return string.Empty;
        }

        //Calculate total time
        public void CalculateTotalTime()
        {
            // Calculate Total time
            TimeSpan tempTimeSpent = new TimeSpan(0);

            // Logs missing a start or an end add nothing. For example, spans of 1 h 30 min and 45
            // min plus one open log sum to 2 h 15 min.
            foreach (WorkLog_FindService log in WorkLogs)
            {
                if (!String.IsNullOrEmpty(log.StartTime) && !String.IsNullOrEmpty(log.EndTime))
                {
                    DateTime entryTimeFormartted = DateTime.ParseExact(log.StartTime, "yyyy-MM-dd HH:mm:ss", null);
                    DateTime exitTimeFormartted = DateTime.ParseExact(log.EndTime, "yyyy-MM-dd HH:mm:ss", null);
                    tempTimeSpent += exitTimeFormartted.Subtract(entryTimeFormartted);
                }
            }

            // The result is the localized TotalTime label, then ": ", then the formatted sum.
            TotalTime = AppResources.TotalTime + ": " + BaseViewModel.TimeSpanToString(tempTimeSpent);
        }
        #endregion

        #region Get-Set

        /// <summary>
        /// The setter keeps the two visibility flags opposite: setting this to false sets
        /// Visible_NoWorkLogs to true. Setting Visible_NoWorkLogs directly does not update this
        /// flag.
        /// </summary>
        public bool Visible_HaveWorkLogs
        {
            get { return _visible_HaveWorkLogs; }
            set
            {
                _visible_HaveWorkLogs = value;
                NotifyPropertyChanged();
                Visible_NoWorkLogs = !value;
            }
        }

        public bool Visible_NoWorkLogs
        {
            get { return _visible_NoWorkLogs; }
            set
            {
                _visible_NoWorkLogs = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<WorkLogToDisplay> WorkLogToDisplay
        {
            get { return _workLogToDisplay; }
            set
            {
                _workLogToDisplay = value;
                // Raised whenever the collection is replaced. Adding or removing items is reported
                // by the ObservableCollection itself.
                NotifyPropertyChanged();
            }
        }

        public string TotalTime
        {
            get { return _totalTime; }
            set
            {
                _totalTime = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged    

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "TotalTime" from the
        /// TotalTime setter. The event fires even when the new value equals the old one.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

/*
 * Drives the action-plan list page. It holds a start and an end date, both set to the current
 * moment at construction, and a date format taken from the current culture. OptionsClicked opens
 * an action sheet whose single Add Task entry navigates to the add-task route, and TaskClicked
 * navigates to the task drawer route. Both commands return early while the base view model reports
 * Busy.
 */
namespace GEOS.ViewModels.APM.ActionPlans
{
    using Acr.UserDialogs;
    using GEOS.Resources;
    using GEOS.ViewModels.Common;
    using System;
    using System.Globalization;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class APListManagerViewModel : BaseViewModel
    {
        private Command optionsClicked;
        private Command taskClicked;

        public APListManagerViewModel()
        {
            // Short date pattern of the culture active at construction, for example "M/d/yyyy"
            // under en-US; it is read once and not refreshed later.
            this.FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // Both dates start at DateTime.Now including the time of day, so the initial range
            // covers a single instant.
            this.StartDate = this.EndDate = DateTime.Now;
        }


        public void OnAppearing()
        {
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (this.IsImpersonate)
            {
                this.ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        private void PerformOptionsClicked()
        {
            // Check busyflag to prevent overload
            if (this.GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            // The sheet holds one action plus Cancel, and choosing Cancel does nothing further;
            // the call is not awaited, so the method returns while the sheet is still open.
            UserDialogs.Instance.ActionSheet(
                    new ActionSheetConfig()
                    .SetTitle(Resources.AppResources.Options)
                    .Add("Add Task", () => this.AddTask(), null)
                    .SetCancel(Resources.AppResources.Cancel));
        }

        /// <summary>
        /// Public and without a busy check, so it can be called directly as well as from the action
        /// sheet; being async void, its callers cannot observe when navigation finishes or whether
        /// it fails.
        /// </summary>
        public async void AddTask()
        {
            await Shell.Current.GoToAsync("AP_AddTask");
        }

        private async void PerformTaskClicked()
        {
            // Check busyflag to prevent overload
            if (this.GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            await Shell.Current.GoToAsync("AP_TaskDrawerManager");
        }

        #region ATTRIBUTES

        public string FormatDate { get; set; }

        private DateTime _startDate;

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                SetProperty(ref _startDate, value);
            }
        }

        private DateTime _endDate;

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                SetProperty(ref _endDate, value);
            }
        }

        #endregion

        #region COMMANDS
        public ICommand OptionsClicked
        {
            get
            {
                if (this.optionsClicked == null)
                {
                    this.optionsClicked = new Command(this.PerformOptionsClicked);
                }

                return this.optionsClicked;
            }
        }


        /// <summary>
        /// Lazily created and cached like OptionsClicked, so bindings share one instance.
        /// </summary>
        public ICommand TaskClicked
        {
            get
            {
                if (this.taskClicked == null)
                {
                    this.taskClicked = new Command(this.PerformTaskClicked);
                }

                return this.taskClicked;
            }
        }
        #endregion
    
}
}

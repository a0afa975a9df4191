/*
 * Backs the action-plan module's landing page. OnAppearing refreshes the impersonation banner from
 * stored preferences. The GoActionPlansList command routes to the action-plan list through Shell,
 * unless the base view model reports itself busy.
 */
namespace GEOS.ViewModels.APM
{
    using Acr.UserDialogs;
    using GEOS.Resources;
    using GEOS.ViewModels.Common;
    using System;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class APMPageViewModel : BaseViewModel
    {
        private Command goActionPlansList;

        public APMPageViewModel()
        {
        }

        public void OnAppearing()
        {
            // Reads the flag each time the page appears and defaults to false when it was never
            // stored, so a change made on another page shows up on the next appearance.
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (this.IsImpersonate)
            {
                this.ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        #region ATTRIBUTES
        #endregion

        private async void PerformGoActionPlansList()
        {
            // Check busyflag to prevent overload
            if (this.GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            await Shell.Current.GoToAsync("APListManager");
        }

        #region COMMANDS
        /// <summary>
        /// Built on first access and cached, so every binding receives the same Command instance.
        /// </summary>
        public ICommand GoActionPlansList
        {
            get
            {
                if (this.goActionPlansList == null)
                {
                    this.goActionPlansList = new Command(this.PerformGoActionPlansList);
                }

                return this.goActionPlansList;
            }
        }
        #endregion
    }
}

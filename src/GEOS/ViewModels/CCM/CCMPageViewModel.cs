/*
 * Backs the connector module's landing page. It shows an upper-cased Connectors label and offers
 * GoCatalogue, which shows a loading dialog and navigates through Shell to the catalogue route.
 * GoCatalogue does nothing while the base view model reports Busy.
 */
namespace GEOS.ViewModels.CCM
{
    using Acr.UserDialogs;
    using GEOS.Resources;
    using GEOS.ViewModels.Common;
    using System;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class CCMPageViewModel : BaseViewModel
    {
        private string _connectorsText;
        private Command goCatalogue;

        public CCMPageViewModel()
        {
            // ToUpper uses the current culture, so the label's casing follows the device language
            // active at construction.
            this.ConnectorsText = AppResources.Connectors.ToUpper();
        }

        public void OnAppearing()
        {
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (this.IsImpersonate)
            {
                this.ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        private async void PerformGoCatalogue()
        {
            // Check busyflag to prevent overload
            if (this.GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            // The loading dialog is shown here but never hidden in this class, so after navigation
            // it stays up until other code hides it.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await System.Threading.Tasks.Task.Delay(50);

            await Shell.Current.GoToAsync("CCatalogueManager");
        }

        #region ATTRIBUTES

        public string ConnectorsText
        {
            get
            {
                return this._connectorsText;
            }

            set
            {
                this.SetProperty(ref this._connectorsText, value);
            }
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Created on first read and cached, so every binding gets the same Command.
        /// </summary>
        public ICommand GoCatalogue
        {
            get
            {
                if (this.goCatalogue == null)
                {
                    this.goCatalogue = new Command(this.PerformGoCatalogue);
                }

                return this.goCatalogue;
            }
        }

        #endregion
    }
}

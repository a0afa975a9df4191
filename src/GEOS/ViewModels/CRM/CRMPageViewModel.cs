/*
 * Backs the CRM landing page: the constructor builds the upper-cased customers caption once,
 * OnAppearing refreshes the impersonation banner from stored preferences on each appearance, and
 * three lazily created commands each push a Shell route for contacts, sites or car OEM lists.
 * Every command handler first asks the base view model for its busy status and returns without
 * navigating while it reads Busy, so taps made during another action are dropped.
 */
using System;
using System.Windows.Input;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Xamarin.Forms;

namespace GEOS.ViewModels.CRM
{
    public class CRMPageViewModel : Common.BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Constructor of the ViewModel
        /// </summary>
        public CRMPageViewModel()
        {
            // ToUpper with no culture argument applies the current culture's casing rules, so the
            // caption follows the device language.
            CustomersText = AppResources.Customers.ToUpper();
        }


        /// <summary>
        /// Method called when the page appears
        /// </summary>
        public void OnAppearing()
        {
            // Read again on every appearance, so a change to the stored flag since the last visit
            // is picked up without rebuilding the view model.
            IsImpersonate = Xamarin.Essentials.Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                // ImpersonateUser is only written when the flag is true; when it is false the text
                // from an earlier appearance is left as it was.
                ImpersonateUser = AppResources.IdentifiedAs + " " + Xamarin.Essentials.Preferences.Get("ImpersonateUser", "");
            }
        }
        #endregion

        #region Getters and Setters

        private string _customersText;
        public string CustomersText
        {
            get { return _customersText; }
            set { SetProperty(ref _customersText, value); }
        }

        #endregion

        #region Commands

        #region GoContacts

        /// <summary>
        /// Command to GoContacts
        /// </summary>
        Command goContacts;
        /// <summary>
        /// The ??= creates the Command on first read and hands back that same instance on every
        /// later read.
        /// </summary>
        public ICommand GoContacts => goContacts ??= new Command(PerformGoContacts);

        /// <summary>
        /// Method to GoContacts
        /// </summary>        
        private async void PerformGoContacts()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            await Xamarin.Forms.Shell.Current.GoToAsync("ContactsManager");
        }

        #endregion

        #region GoSites

        /// <summary>
        /// Command to GoSites
        /// </summary>
        Command goSites;
        public ICommand GoSites => goSites ??= new Command(PerformGoSites);

        /// <summary>
        /// Method to GoSites
        /// </summary>        
        private async void PerformGoSites()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            await Xamarin.Forms.Shell.Current.GoToAsync("SitesManager");
        }

        #endregion

        #region GoCarOEMList

        /// <summary>
        /// Command to GoCarOEMList
        /// </summary>
        Command goCarOEMList;
        public ICommand GoCarOEMList => goCarOEMList ??= new Command(PerformGoCarOEMList);

        /// <summary>
        /// Method to GoCarOEMList
        /// </summary>        
        private async void PerformGoCarOEMList()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await Shell.Current.GoToAsync("CarOEMManager");
        }

        #endregion
        #endregion
    }
}

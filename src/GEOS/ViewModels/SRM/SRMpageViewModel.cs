/*
 * Backs the SRM landing page with two upper-case labels, the impersonation banner and two
 * navigation commands. The labels are set once in the constructor from the current resources, so a
 * later language change does not update them here. On each appearance the impersonation flag and
 * name are re-read from Preferences. Each command is created on first use and cached. It navigates
 * through Shell to "PurchaseOrdersManager" or "ContactsManager" unless GetBusyStatus reports Busy.
 * Unlike the PCM page, no loading dialog is shown before navigating.
 */
using System;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.SRM
{
    public class SRMpageViewModel : BaseViewModel
    {
        private string _customersText;
        private string _purchaseOrdersText;
        Command goPurchaseOrders;
        Command goContacts;

        public SRMpageViewModel()
        {
            PurchaseOrdersText = AppResources.PurchaseOrders.ToUpper();
            CustomersText = AppResources.Customers.ToUpper();
        }
        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                // The banner text is rebuilt only while impersonating; when the flag is false,
                // ImpersonateUser keeps whatever it held before.
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        public string CustomersText
        {
            get { return _customersText; }
            set { SetProperty(ref _customersText, value); }
        }

        public string PurchaseOrdersText
        {
            get { return _purchaseOrdersText; }
            set { SetProperty(ref _purchaseOrdersText, value); }
        }

        async void PerformGoPurchaseOrders()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                await Shell.Current.GoToAsync("PurchaseOrdersManager");
            }
        }

        async void PerformGoContacts()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                await Shell.Current.GoToAsync("ContactsManager");
            }
        }

        public ICommand GoPurchaseOrders => goPurchaseOrders ?? (goPurchaseOrders = new Command(PerformGoPurchaseOrders));
        public ICommand GoContacts => goContacts ?? (goContacts = new Command(PerformGoContacts));
    }
}

/*
 * Backs the WMS landing page. On first appearance it reads the user's info from secure storage and
 * the company list from the API, and keeps only companies whose business type id is 1479 as
 * warehouses. Users in the permitted employee-id or job-code lists, or in organization EWHQ, get
 * every warehouse with the preferred one preselected. Users of EWRO get only the EWRO entry, and
 * everyone else keeps the empty list. Both navigation commands need a selected warehouse, save its
 * abbreviation as the preferred WMS warehouse and then open their page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.WMS.Articles;
using GEOS.Views.WMS.Packing;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.WMS
{
    public class WMSPageViewModel : BaseViewModel
    {
        #region Constructor

        APIServices api;
        CompaniesModel AllCompanies;
        UserInfo UserInfo;

        /// <summary>
        /// Exact-match lists checked in LoadWarehouses; a user matching either one sees every
        /// warehouse.
        /// </summary>
        readonly List<int> PermittedIDs = new List<int> { 2549, 1252, 2195, 1253, 2966, 1251, 3785, 3712 };
        readonly List<string> PermittedJDs = new List<string> { "JD1CEO", "JD1COO", "JD5RD1EM", "JD1GM", "JD8TAM", "JD2CMD", "JD2SMD", "JD1OMD", "JD2QMD", "JD2TMD", "JD2AMD", "JD1BPC", "JD4EHGMA", "JD4EHCPM", "JD1ROM" };

        public WMSPageViewModel()
        {
            ProductsText = AppResources.Products.ToUpper();
            PackingText = AppResources.Packing.ToUpper();

            api = new APIServices();

            WarehousesList = new ObservableCollection<CompaniesItem>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Refreshes the impersonation banner on every appearance, but loads warehouses only while
        /// AllCompanies is null, so a failed load is retried next time.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (AllCompanies == null)
            {
                await LoadWarehouses();
            }
        }

        private async Task LoadWarehouses()
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            try
            {
                // UserInfo is read first. If reading or parsing fails, the companies are never
                // requested, AllCompanies stays null, and the finally block skips filtering.
                UserInfo = JsonConvert.DeserializeObject<UserInfo>(await SecureStorage.GetAsync("UserInfo"));
                AllCompanies = await api.CompaniesInfo();
            }
            catch (Exception ex)
            {
                PopUpNoConnection noInternetConnectionPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(noInternetConnectionPopUp, true);

                Dictionary<string, string> data = await SendDataToAppCenter();
                Crashes.TrackError(ex, data);
            }
            finally
            {
                // Runs after success or failure. Filtering happens only when companies were
                // returned; the loading dialog is hidden either way.
                if (AllCompanies != null && AllCompanies.Companies.Count > 0)
                {
                    List<Models.CompaniesItem> companiesAux = new List<Models.CompaniesItem>();

                    foreach (var warehouse in AllCompanies.Companies)
                    {
                        if (warehouse.BusinessType.Id == 1479)
                        {
                            // Only three fields are copied, and the flag name gets a prefix, e.g.
                            // CountryISO2 "ES" becomes "flag_ES".
                            companiesAux.Add(
                                new Models.CompaniesItem
                                {
                                    Abbreviation = warehouse.Abbreviation,
                                    Country = warehouse.Country,
                                    CountryISO2 = "flag_" + warehouse.CountryISO2
                                });
                        }
                    }

                    // The permission checks run in order: the ID list, the job-code list, then the
                    // EWHQ organization. EWRO is considered only when all of these fail.
                    if (PermittedIDs.Contains(UserInfo.LinkedEmployeeID) || PermittedJDs.Contains(UserInfo.JobDescription.JobCode) || UserInfo.JobDescription.Organization.Equals("EWHQ"))
                    {
                        WarehousesList = new ObservableCollection<CompaniesItem>(companiesAux);

                        // No warehouse is selected if the preferred abbreviation, EWHQ by default,
                        // matches no listed warehouse; the first match is taken if several match.
                        SelectedWarehouse = WarehousesList.FirstOrDefault(w => w.Abbreviation.Equals(Preferences.Get("PreferedWarehouse_WMS", "EWHQ")));
                    }
                    else if (UserInfo.JobDescription.Organization.Equals("EWRO"))
                    {
                        // The list holds just the first filtered warehouse whose abbreviation is
                        // EWRO, and that entry is preselected.
                        WarehousesList = new ObservableCollection<CompaniesItem>() { companiesAux.FirstOrDefault(w => w.Abbreviation.Equals("EWRO")) };

                        SelectedWarehouse = WarehousesList[0];
                    }
                }

                await Task.Delay(50);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        #region Commands and MVVM actions

        /// <summary>
        /// Ignored while busy. Without a selection it only shows an alert; otherwise it stores the
        /// preference when it changed and opens the articles catalogue, leaving the loading dialog
        /// for the next page.
        /// </summary>
        private async void PerformGo_Products_Articles()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (SelectedWarehouse != null)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                if (!Preferences.Get("PreferedWarehouse_WMS", "").Equals(SelectedWarehouse.Abbreviation))
                {
                    Preferences.Set("PreferedWarehouse_WMS", SelectedWarehouse.Abbreviation);
                }

                await Shell.Current.GoToAsync(nameof(WMS_ArticlesCatalogue));
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.WMS_SelectWarehouseMandatory, AppResources.Ok);
            }
        }

        /// <summary>
        /// Same flow as the articles command, but it opens the boxes-in-progress manager page.
        /// </summary>
        private async void PerformGo_Packing_BoxesInProgress()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (SelectedWarehouse != null)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                if (!Preferences.Get("PreferedWarehouse_WMS", "").Equals(SelectedWarehouse.Abbreviation))
                {
                    Preferences.Set("PreferedWarehouse_WMS", SelectedWarehouse.Abbreviation);
                }

                await Shell.Current.GoToAsync(nameof(BoxesInProgressManagerPage));
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.WMS_SelectWarehouseMandatory, AppResources.Ok);
            }
        }

        #endregion

        #region MVVM variables

        /// <summary>
        /// Replaced as a whole in LoadWarehouses rather than edited in place, so SetProperty
        /// notifies the binding of the new instance.
        /// </summary>
        private ObservableCollection<CompaniesItem> _warehousesList;
        public ObservableCollection<CompaniesItem> WarehousesList
        {
            get => _warehousesList;
            set => SetProperty(ref _warehousesList, value);
        }

        private CompaniesItem _selectedWarehouse;
        public CompaniesItem SelectedWarehouse
        {
            get => _selectedWarehouse;
            set => SetProperty(ref _selectedWarehouse, value);
        }

        private string _productsText;
        public string ProductsText
        {
            get => _productsText;
            set => SetProperty(ref _productsText, value);
        }

        private string _packingText;
        public string PackingText
        {
            get => _packingText;
            set => SetProperty(ref _packingText, value);
        }

        /// <summary>
        /// Navigation commands are created on first access and reused afterwards.
        /// </summary>
        Command go_Products_Articles;
        public ICommand Go_Products_Articles
        {
            get
            {
                if (go_Products_Articles == null)
                    go_Products_Articles = new Command(PerformGo_Products_Articles);
                return go_Products_Articles;
            }
        }

        Command go_Packing_BoxesInProgress;
        public ICommand Go_Packing_BoxesInProgress
        {
            get
            {
                if (go_Packing_BoxesInProgress == null)
                    go_Packing_BoxesInProgress = new Command(PerformGo_Packing_BoxesInProgress);
                return go_Packing_BoxesInProgress;
            }
        }

        #endregion
    }
}

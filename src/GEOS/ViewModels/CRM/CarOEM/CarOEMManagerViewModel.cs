/*
 * Loads the list of car OEMs for display, the first time the page appears. OnAppearing refreshes
 * the impersonation banner on every appearance, but it calls LoadInfo only while CarOEMSResponse
 * is still null. LoadInfo shows a loading overlay and fetches the list. It sorts the entries by
 * name, rewrites each logo address and appends them to CarOEMsList before revealing the content.
 * If the list is missing or empty, it navigates back one level instead.
 */
using Acr.UserDialogs;
using GEOS.Models.CRM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.CRM.CarOEM
{
    public class CarOEMManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Doubles as the "already loaded" flag for OnAppearing. A failed fetch leaves it null, so
        /// the next appearance tries again.
        /// </summary>
        public CarOEMSResponse CarOEMSResponse;

        APIServices api;

        bool _isVisible;
        ObservableCollection<CarOEMS> _carOEMsList;

        public CarOEMManagerViewModel()
        {
            api = new APIServices();
            CarOEMsList = new ObservableCollection<CarOEMS>();
        }

        public async void OnAppearing()
        {
            // Re-read on each appearance, so a change made on another page shows up here too.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (CarOEMSResponse == null)
            {
                // Keeps the content hidden until the list has been filled.
                IsVisible = false;
                await LoadInfo();
            }
        }

        private async Task LoadInfo()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            try
            {
                CarOEMSResponse = await api.GetCarOEMSList();
            }
            catch (Exception ex)
            {
                PopUpNoConnection pop = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pop);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Runs after both success and failure. A null response or zero entries leads to
                // GoToAsync(".."), which pops this page. A response holding entries is copied into
                // CarOEMsList.
                if (CarOEMSResponse != null && CarOEMSResponse.Caroems.Count > 0)
                {
                    // Sorts by Name before adding, so entries named "Zeta" and "Alpha" appear as
                    // Alpha, then Zeta.
                    foreach (CarOEMS carOEM in CarOEMSResponse.Caroems.OrderBy(x => x.Name).ToList())
                    {
                        // Only addresses containing the old prefix change. A null LogoUrl stays
                        // null because of the null-conditional call.
                        carOEM.LogoUrl = carOEM.LogoUrl?.Replace("old-images.example/GEOS/Images?", "images-api.example/GEOS/Images.aspx?");
                        CarOEMsList.Add(carOEM);
                    }

                    IsVisible = true;

                    await Task.Delay(100);
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
            }

            // Reached after either branch of the finally block, so the overlay closes whether the
            // list loaded or the page navigated back.
            UserDialogs.Instance.HideLoading();
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ObservableCollection<CarOEMS> CarOEMsList
        {
            get => _carOEMsList;
            set => SetProperty(ref _carOEMsList, value);
        }

    }
}

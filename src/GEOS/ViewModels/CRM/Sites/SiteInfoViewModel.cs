/*
 * Shows the details of one customer site received through Shell navigation. Shell sets
 * SiteInfoJson from the query parameter of the same name. The setter unescapes the value, prepares
 * it, and deserializes it into a CustomerClass. LoadInfo then fills the logo, title, address line
 * and email flag, reveals the content and hides the loading dialog. The phone, location and
 * website commands each ask for confirmation before handing the stored value to the platform
 * dialer, maps or browser. The email command copies the address and shows a toast. All of these
 * commands read Site, so they rely on LoadInfo having run first.
 */
using GEOS.Models.CRM;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using System.Drawing;
using Newtonsoft.Json;

namespace GEOS.ViewModels.CRM.Sites
{
    /// <summary>
    /// Class to SiteInfoViewModel
    /// </summary>
    [QueryProperty("SiteInfoJson", "SiteInfoJson")]
    public class SiteInfoViewModel : BaseViewModel
    {
        #region Attributes

        string _siteInfoJson;
        public string SiteInfoJson
        {
            get { return _siteInfoJson; }
            set
            {
                try
                {
                    // A null query value becomes an empty string before unescaping. The
                    // percent-encoding added for the navigation URI is undone here.
                    _siteInfoJson = Uri.UnescapeDataString(value ?? string.Empty);
                    _siteInfoJson = ReplaceSpecialCharactersToDeserialize(_siteInfoJson);
                    // The catch covers unescaping, the replace step and deserialization. LoadInfo
                    // is async void, so exceptions raised inside it are not delivered to this
                    // catch.
                    LoadInfo(JsonConvert.DeserializeObject<CustomerClass>(_siteInfoJson));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, null);
                }
            }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        CustomerClass _site;
        public CustomerClass Site
        {
            get { return _site; }
            set
            {
                SetProperty(ref _site, value);
            }
        }

        string _fullAdressLocation;
        public string FullAdressLocation
        {
            get { return _fullAdressLocation; }
            set { SetProperty(ref _fullAdressLocation, value); }
        }

        bool _emailVisible;
        public bool EmailVisible
        {
            get { return _emailVisible; }
            set { SetProperty(ref _emailVisible, value); }
        }

        #endregion

        #region Constructor
        public SiteInfoViewModel()
        {
        }

        /// <summary>
        /// Method to LoadInfo
        /// </summary>
        private async void LoadInfo(CustomerClass site)
        {
            Site = site;

            // The logo path is built from the group's Id and Name. Caching is switched off, so the
            // image is requested again each time a logo source is created.
            CompanyLogo = new UriImageSource { Uri = new Uri($"https://api.company.example/GEOS/Images.aspx?filepath=/Images/Customers/{ Site.Group.Id }/{Site.Group.Name}.png"), CacheValidity = TimeSpan.FromHours(1), CachingEnabled = false };

            // The title joins the group name and the plant with a spaced dash.
            Title = Site.Group.Name + " - " + Site.Plant;

            // The state part is added only when State has text. For address A, zipcode Z, state S
            // and country C this gives "A, Z S, C"; without a state it gives "A, Z C".
            if (!string.IsNullOrEmpty(Site.State))
            {
                FullAdressLocation = Site.Address + ", " + Site.Zipcode + " " + Site.State + ", " + Site.Country;
            }
            else
            {
                FullAdressLocation = Site.Address + ", " + Site.Zipcode + " " + Site.Country;
            }

            // EmailVisible is only ever set to true here, so it stays at its default false when
            // there is no email.
            if (!string.IsNullOrEmpty(Site.Email))
                EmailVisible = true;

            // IsVisible is raised before the 50 ms pause, so the content is bound while the
            // loading dialog still covers it.
            IsVisible = true;
            await Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        #endregion

        #region Toolbar

        Command phoneClicked;
        public ICommand PhoneClicked => phoneClicked ??= new Command(PerformPhoneClicked);

        /// <summary>
        /// Method to PhoneClicked
        /// </summary>
        private void PerformPhoneClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // An empty phone makes the tap do nothing; no dialog is shown.
            if (!string.IsNullOrEmpty(Site.Phone))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.WantCall + " " + Site.Phone + " ?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            try
                            {
                                // Any failure to open the dialer shows the generic error alert and
                                // is reported together with the data from SendDataToAppCenter.
                                PhoneDialer.Open(Site.Phone);
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                                Crashes.TrackError(ex, await SendDataToAppCenter());
                            }
                        }
                    }
                });
            }
        }

        Command emailClicked;
        public ICommand EmailClicked => emailClicked ??= new Command(PerformEmailClicked);

        /// <summary>
        /// Method to EmailClicked
        /// </summary>
        private async void PerformEmailClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // The email is copied as stored; the toast confirms the copy in the app's blue, at the
            // top, for two seconds.
            await Clipboard.SetTextAsync(Site.Email);

            var toastConfig = new ToastConfig(AppResources.Copied);
            toastConfig.BackgroundColor = Xamarin.Forms.Color.FromHex("#4f9fd8");
            toastConfig.MessageTextColor = Xamarin.Forms.Color.White;
            toastConfig.Position = ToastPosition.Top;
            toastConfig.Duration = TimeSpan.FromSeconds(2);

            UserDialogs.Instance.Toast(toastConfig);
        }

        Command locationClicked;
        public ICommand LocationClicked => locationClicked ??= new Command(PerformLocationClicked);

        /// <summary>
        /// Method to LocationClicked
        /// </summary>
        private async void PerformLocationClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // Only the address and the zipcode are required; the city and the country may be empty
            // and are still passed to the placemark.
            if (!string.IsNullOrEmpty(Site.Address) && !string.IsNullOrEmpty(Site.Zipcode))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.WantOpenLocation + " " + FullAdressLocation + " ?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            // The site fields are mapped onto a Xamarin.Essentials Placemark,
                            // which OpenMapsAsync hands to the device's map app.
                            var placemark = new Placemark
                            {
                                CountryName = Site.Country,
                                PostalCode = Site.Zipcode,
                                Locality = Site.City,
                                Thoroughfare = Site.Address
                            };

                            try
                            {
                                await placemark.OpenMapsAsync();
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                                Crashes.TrackError(ex, await SendDataToAppCenter());
                            }
                        }
                    }
                });
            }
            else
            {
                // The alert has an empty title. It is the one branch in which an incomplete site
                // gives the user feedback instead of doing nothing.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", AppResources.InsufficientInfoLocation, AppResources.Ok);
            }
        }

        Command websiteClicked;
        public ICommand WebsiteClicked => websiteClicked ??= new Command(PerformWebsiteClicked);

        /// <summary>
        /// Method to WebsiteClicked
        /// </summary>
        private void PerformWebsiteClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // An empty website ends the tap silently, with no alert.
            if (!string.IsNullOrEmpty(Site.Website))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.WantOpenWebsite + ": " + Site.Website + " ?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await Browser.OpenAsync(Site.Website, BrowserLaunchMode.SystemPreferred);
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Set only by LoadInfo. It is bound by the view for the header image.
        /// </summary>
        Xamarin.Forms.UriImageSource _companyLogo;
        public Xamarin.Forms.UriImageSource CompanyLogo
        {
            get { return _companyLogo; }
            set { SetProperty(ref _companyLogo, value); }
        }
    }
}

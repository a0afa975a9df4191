/*
 * Shows one customer's details, from JSON that Shell navigation passes in as the CustomerJson
 * query value. Setting that value decodes it, restores the escaped characters and starts
 * LoadCustomerInfo. LoadCustomerInfo deserializes the customer and loads a photo: the customer's
 * own, else a default for the gender, else a placeholder. It then turns on the phone and email
 * rows and picks an affinity icon. The commands copy the phone number or email to the clipboard
 * with a toast, open the mail app, or ring a number after confirmation. The base class's
 * two-second busy guard drops repeated taps.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace GEOS.ViewModels.CRM.Contacts
{
    /// <summary>
    /// Shell assigns the query parameter named CustomerJson to the property of the same name.
    /// Navigating to this page therefore triggers the load through the setter.
    /// </summary>
    [QueryProperty(nameof(CustomerJson), nameof(CustomerJson))]
    public class InfoCustomerViewModel : BaseViewModel
    {
        private string _customerJson;

        public string CustomerJson
        {
            get { return _customerJson; }
            // The order matters: URI unescaping runs first, then the custom markers from
            // ReplaceSpecialCharactersToDeserialize are turned back into characters. A null value
            // is treated as empty text. The load is started without being awaited, so the setter
            // returns before the data is shown.
            set
            {
                _customerJson = Uri.UnescapeDataString(value ?? string.Empty);
                _customerJson = ReplaceSpecialCharactersToDeserialize(_customerJson);
                LoadCustomerInfo();
            }
        }

        /// <summary>
        /// Shared by LoadCustomerPhoto and LoadDefaultPhoto. The default-photo call overwrites it
        /// when the customer has no photo of its own.
        /// </summary>
        PhotoResponse PhotoResponse;

        APIServices api;

        CostumerITEM _customer;
        bool _isVisible;
        bool _visiblePhone;
        bool _visibleEmail;
        Command copyNumber;
        Command copyEmail;
        bool _visiblePhoto;
        bool _visibleNoPhoto;
        ImageSource _customerPhoto;
        Command emailTapped;

        public Xamarin.Forms.Command<string> ContactTapped { get; }

        public InfoCustomerViewModel()
        {
            api = new APIServices();
            ContactTapped = new Xamarin.Forms.Command<string>(PerformContactTapped);
        }

        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        /// <summary>
        /// Runs as async void from the property setter. Any exception is caught here, reported with
        /// the username properties, and followed by a navigation back. The finally block hides the
        /// loading overlay after a short pause on every path.
        /// </summary>
        private async void LoadCustomerInfo()
        {
            try
            {
                Customer = JsonConvert.DeserializeObject<CostumerITEM>(CustomerJson);

                if (Customer != null)
                {
                    // Awaited first, so the photo or placeholder is decided before IsVisible
                    // reveals the page.
                    await LoadCustomerPhoto(Customer.ID, Customer.Gender);

                    if (!string.IsNullOrEmpty(Customer.PhoneNumber))
                    {
                        VisiblePhone = true;
                    }

                    if (!string.IsNullOrEmpty(Customer.Email))
                    {
                        VisibleEmail = true;
                    }

                    //Icon for Affinity
                    switch (Customer.TELTAREXAffinity)
                    {
                        case "Disliker":
                            Customer.ImageAffinity = "ic_disliker.png";
                            break;
                        case "Neutral":
                            Customer.ImageAffinity = "ic_neutral.png";
                            break;
                        case "Champion":
                            Customer.ImageAffinity = "ic_champion.png";
                            break;
                    }

                    await Task.Delay(100);

                    IsVisible = true;
                }
                else
                {
                    IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(250);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The finally block picks the picture. It uses decoded Base64 contents when the response
        /// has them. Otherwise, if a gender is known, it falls back to LoadDefaultPhoto. When
        /// neither applies, VisiblePhoto is false, which shows the no-photo placeholder.
        /// </summary>
        public async Task LoadCustomerPhoto(int Id, Gender gender)
        {
            try
            {
                PhotoResponse = await api.GetPhotoContacts(Id);
            }
            catch (Exception ex)
            {
                PopUpNoConnection pop = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pop);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                //If user doesn't have a photo then needs to get the default photo
                if (PhotoResponse != null && !string.IsNullOrEmpty(PhotoResponse.Photo.Contents))
                {
                    byte[] Base64Stream = Convert.FromBase64String(PhotoResponse.Photo.Contents);
                    // The factory builds a new MemoryStream over the same bytes each time the
                    // image is requested, so the source can be read more than once.
                    CustomerPhoto = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
                    VisiblePhoto = true;
                }
                else if (gender != null)
                {
                    await LoadDefaultPhoto(gender.Id);
                }
                else
                {
                    VisiblePhoto = false;
                }
            }

        }

        /// <summary>
        /// Works like the customer-photo path. With no usable contents, VisiblePhoto becomes false,
        /// which also turns on VisibleNoPhoto.
        /// </summary>
        private async Task LoadDefaultPhoto(int genderId)
        {
            try
            {
                PhotoResponse = await api.GetPhotoDefault(genderId);
            }
            catch (Exception ex)
            {
                PopUpNoConnection pop = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pop);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (PhotoResponse != null && !string.IsNullOrEmpty(PhotoResponse.Photo.Contents))
                {
                    byte[] Base64Stream = Convert.FromBase64String(PhotoResponse.Photo.Contents);
                    CustomerPhoto = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
                    VisiblePhoto = true;
                }
                else
                {
                    VisiblePhoto = false;
                }
            }
        }

        /// <summary>
        /// A tap within two seconds of an earlier guarded tap is ignored. Otherwise a yes/no dialog
        /// appears, and the dialer opens only if the user confirms.
        /// </summary>
        public void PerformContactTapped(string contact)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.WantCall + " " + contact + " ?",
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        OpenPhoneDialer(contact);
                    }
                }
            });
        }

        /// <summary>
        /// Any error from the platform dialer is shown in an alert that includes the exception
        /// text.
        /// </summary>
        public async void OpenPhoneDialer(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex, "Ok");
            }
        }

        /// <summary>
        /// Shares the busy guard with the other tap handlers, then copies the phone number and
        /// shows a two-second "copied" toast at the top of the screen.
        /// </summary>
        private async void PerformCopyNumber()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            await Clipboard.SetTextAsync(Customer.PhoneNumber);

            Color color = Color.FromHex("#4f9fd8");

            var toastConfig = new ToastConfig(AppResources.Copied)
            {
                BackgroundColor = color,
                MessageTextColor = Color.White,
                Position = ToastPosition.Top,
                Duration = TimeSpan.FromSeconds(2)
            };

            UserDialogs.Instance.Toast(toastConfig);
        }

        /// <summary>
        /// Same flow as PerformCopyNumber, but for the email address.
        /// </summary>
        private async void PerformCopyEmail()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            await Clipboard.SetTextAsync(Customer.Email);

            Color color = Color.FromHex("#4f9fd8");

            var toastConfig = new ToastConfig(AppResources.Copied)
            {
                BackgroundColor = color,
                MessageTextColor = Color.White,
                Position = ToastPosition.Top,
                Duration = TimeSpan.FromSeconds(2)
            };

            UserDialogs.Instance.Toast(toastConfig);
        }

        /// <summary>
        /// Opens the default mail app with a "mailto:" address. A failure is reported with the
        /// username properties and shows a generic error alert.
        /// </summary>
        private async void PerformEmailTapped()
        {
            try
            {
                await Launcher.OpenAsync(new Uri("mailto:" + Customer.Email));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert("", AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        public CostumerITEM Customer
        {
            get => _customer;
            set => SetProperty(ref _customer, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool VisiblePhone
        {
            get => _visiblePhone;
            set => SetProperty(ref _visiblePhone, value);
        }

        public bool VisibleEmail
        {
            get => _visibleEmail;
            set => SetProperty(ref _visibleEmail, value);
        }

        /// <summary>
        /// Built on first access and then reused, so bindings always receive the same command
        /// instance.
        /// </summary>
        public ICommand CopyNumber
        {
            get
            {
                if (copyNumber is null)
                {
                    copyNumber = new Command(PerformCopyNumber);
                }

                return copyNumber;
            }
        }

        public ICommand CopyEmail
        {
            get
            {
                if (copyEmail is null)
                {
                    copyEmail = new Command(PerformCopyEmail);
                }

                return copyEmail;
            }
        }

        public bool VisiblePhoto
        {
            get => _visiblePhoto;
            // Always sets VisibleNoPhoto to the opposite value, so exactly one of the photo and
            // the placeholder is shown. This happens even when the value did not change.
            set
            {
                SetProperty(ref _visiblePhoto, value);
                VisibleNoPhoto = !value;
            }
        }

        public bool VisibleNoPhoto
        {
            get => _visibleNoPhoto;
            set => SetProperty(ref _visibleNoPhoto, value);
        }

        public ImageSource CustomerPhoto
        {
            get => _customerPhoto;
            set => SetProperty(ref _customerPhoto, value);
        }

        public ICommand EmailTapped
        {
            get
            {
                if (emailTapped is null)
                {
                    emailTapped = new Command(PerformEmailTapped);
                }

                return emailTapped;
            }
        }
    }
}

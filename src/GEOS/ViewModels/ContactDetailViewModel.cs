/*
 * Shows one employee's contact card from a JSON object received as a Shell query parameter.
 * Setting EmployeeJson deserialises it, normalises the mobile number and fills the bound name, job
 * and contact fields. Each contact line becomes visible only when its value is non-empty; then the
 * employee photo is fetched and decoded, and VisiblePhoto sets VisibleNoPhoto to its opposite. Tap
 * commands confirm and open the phone dialer, open a mailto link, or copy a value to the clipboard
 * with a short toast. Most of these handlers do nothing while the status is Busy.
 */
namespace GEOS.ViewModels
{
	using System;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using GEOS.Models;
    using GEOS.Resources;
    using GEOS.Services;
    using GEOS.ViewModels.Common;
    using Microsoft.AppCenter.Crashes;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using GEOS.Views;
    using Newtonsoft.Json;

    /// <summary>
    /// Shell navigation assigns the EmployeeJson query parameter to the property of the same name,
    /// and that assignment starts all loading.
    /// </summary>
    [QueryProperty(nameof(EmployeeJson), nameof(EmployeeJson))]
    public class ContactDetailViewModel : BaseViewModel
    {
        #region Attributes

        private string _employeeJson;
        APIServices api;
        /// <summary>
        /// Deserialised employee; the display fields, the photo request and the mailto link all
        /// read from it.
        /// </summary>
        EmployeeITEM Employee;
        /// <summary>
        /// Response of the last photo request; if it is non-null after the request, the photo is
        /// shown.
        /// </summary>
        PhotoResponse PhotoResponse;

        private ImageSource _photo;
        private bool _visiblePhoto;
        private bool _visibleNoPhoto;
        private bool _visibleSkype;
        private bool _visiblePhone;
        private bool _visibleEmail;
        private string _name;
        private string _skype;
        private string _email;
        private string _phoneNumber;
        private string _job;
        private string _nameAbbreviation;

        #endregion

        #region Properties

        public string EmployeeJson
        {
            get => _employeeJson;
            // The incoming value goes through ReplaceSpecialCharactersToDeserialize and is
            // deserialised into Employee. A mobile number that starts with a space gets a "+" in
            // its place, so " 34 600 000 000" becomes "+34 600 000 000".
            set
            {
                _employeeJson = Uri.UnescapeDataString(value ?? string.Empty);
                _employeeJson = ReplaceSpecialCharactersToDeserialize(value);
                Employee = JsonConvert.DeserializeObject<EmployeeITEM>(_employeeJson);
                if (Employee != null)
                    if (Employee.MobilePhone != null && Employee.MobilePhone.StartsWith(" "))
                        Employee.MobilePhone = "+" + Employee.MobilePhone.TrimStart();
                DisplayInfos();
            }
        }

        public ImageSource Photo 
        { 
            get { return _photo; }
            set { SetProperty(ref _photo, value); }
        }
        public bool VisiblePhoto 
        { 
            get { return _visiblePhoto; }
            // Setting this also sets VisibleNoPhoto to the opposite, so exactly one of the two is
            // true after each set.
            set
            {
                SetProperty(ref _visiblePhoto, value);
                VisibleNoPhoto = !value;
            }
        }
        public bool VisibleNoPhoto 
        { 
            get { return _visibleNoPhoto; }
            set { SetProperty(ref _visibleNoPhoto, value); }
        }
        public bool VisibleSkype 
        { 
            get { return _visibleSkype; }
            set { SetProperty(ref _visibleSkype, value); }
        }
        public bool VisiblePhone 
        { 
            get { return _visiblePhone; }
            set { SetProperty(ref _visiblePhone, value); }
        }
        public bool VisibleEmail 
        { 
            get { return _visibleEmail; }
            set { SetProperty(ref _visibleEmail, value); }
        }
        public string Name 
        { 
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public string Skype 
        { 
            get { return _skype; }
            set { SetProperty(ref _skype, value); }
        }
        public string Email 
        { 
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        public string PhoneNumber 
        { 
            get { return _phoneNumber; }
            set { SetProperty(ref _phoneNumber, value); }
        }
        public string Job 
        { 
            get { return _job; }
            set { SetProperty(ref _job, value); }
        }
        public string NameAbbreviation 
        { 
            get { return _nameAbbreviation; }
            set { SetProperty(ref _nameAbbreviation, value); }
        }

        #endregion

        #region Commands

        public Command<string> ContactTapped { get; }
        private Command copySkype;
        /// <summary>
        /// Each command is created on first access and reused after that.
        /// </summary>
        public System.Windows.Input.ICommand CopySkype => copySkype ?? (copySkype = new Command(async () => await PerformCopySkype()));
        private Command copyNumber;
        public System.Windows.Input.ICommand CopyNumber => copyNumber ?? (copyNumber = new Command(async () => await PerformCopyNumber()));
        private Command copyEmail;
        public System.Windows.Input.ICommand CopyEmail => copyEmail ?? (copyEmail = new Command(async () => await PerformCopyEmail()));
        private Command emailTapped;
        public System.Windows.Input.ICommand EmailTapped => emailTapped ?? (emailTapped = new Command(async () => await PerformEmailTapped()));

        #endregion

        /// <summary>
        /// When impersonation is stored in preferences, ImpersonateUser gets the localised prefix
        /// followed by the stored user name.
        /// </summary>
        public ContactDetailViewModel()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            api = new APIServices();
            // The contact lines start hidden, and VisibleEmail is false by default; DisplayInfos
            // turns on only the lines that have a value.
            VisiblePhone = false;
            VisibleSkype = false;
            ContactTapped = new Command<string>(PerformContactTapped);
        }

        #region Functions

        /// <summary>
        /// Copies the employee fields into the bound properties. The visibility flags are only ever
        /// set to true here, so an empty Skype name keeps its line hidden. The loading indicator is
        /// hidden only after the photo attempt has finished, whether it succeeded or not.
        /// </summary>
        private async void DisplayInfos()
        {
            NameAbbreviation = Employee.NameAbbreviation;
            Job = Employee.JobTitle;
            Name = Employee.Name;
            if (!string.IsNullOrEmpty(Employee.MobilePhone))
            {
                PhoneNumber = Employee.MobilePhone;
                VisiblePhone = true;
            }
            if (!string.IsNullOrEmpty(Employee.Skype))
            {
                Skype = Employee.Skype;
                VisibleSkype = true;
            }
            if (!string.IsNullOrEmpty(Employee.Email))
            {
                Email = Employee.Email;
                VisibleEmail = true;
            }
            await LoadPhoto();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Requests a rounded photo for the employee's ID; a failed request shows the no-connection
        /// popup and is reported to App Center. The finally block then sets visibility from whether
        /// PhotoResponse holds a value.
        /// </summary>
        public async Task LoadPhoto()
        {
            try
            {
                PhotoResponse = await api.GetPhotoEmployee(Employee.ID, roundedShape: true);
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (PhotoResponse != null)
                {
                    //convert bytes into image
                    byte[] Base64Stream = Convert.FromBase64String(PhotoResponse.Photo.Contents);
                    // The factory builds a new MemoryStream over the decoded bytes each time the
                    // image loads, so a reload never reads a stream that was already consumed.
                    Photo = ImageSource.FromStream(() => new System.IO.MemoryStream(Base64Stream));
                    VisiblePhoto = true;
                }
                else
                {
                    // Without a response, the no-photo view is shown instead.
                    VisiblePhoto = false;
                }
            }
        }

        /// <summary>
        /// Confirm-then-dial flow: the number appears in the question, and only a Yes opens the
        /// dialer.
        /// </summary>
        public void PerformContactTapped(string contact)
        {
            // While the status is Busy, taps are ignored.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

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
        /// Here the alert shows the exception text itself, and nothing is reported to App Center.
        /// </summary>
        public async void OpenPhoneDialer(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (Exception ae)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error: " + ae, "Ok");
            }
        }

        /// <summary>
        /// Opens the mail app through a mailto URI built from the employee's address; this handler
        /// has no Busy check. An error is reported first and then shown.
        /// </summary>
        private async Task PerformEmailTapped()
        {
            try
            {
                await Launcher.OpenAsync(new Uri("mailto:" + Employee.Email));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert("", ("An error has occurred, please try again. If it persists, contact support. 'support@teltarex.example'"), AppResources.Ok);
            }
        }

        /// <summary>
        /// Copies the Skype name and shows a two-second toast at the bottom of the screen.
        /// </summary>
        private async Task PerformCopySkype()
        {
            // While the status is Busy, copying is skipped; this matches the other tap handlers.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await Clipboard.SetTextAsync(Skype);
            var toastConfig = new ToastConfig(AppResources.Copied)
            {
                BackgroundColor = Color.FromHex("#4f9fd8"),
                MessageTextColor = Color.White,
                Position = ToastPosition.Bottom,
                Duration = TimeSpan.FromSeconds(2)
            };

            UserDialogs.Instance.Toast(toastConfig);
        }

        /// <summary>
        /// Same flow as the Skype copy, for the phone number; a Busy status skips both the copy and
        /// the toast.
        /// </summary>
        private async Task PerformCopyNumber()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await Clipboard.SetTextAsync(PhoneNumber);
            var toastConfig = new ToastConfig(AppResources.Copied)
            {
                BackgroundColor = Color.FromHex("#4f9fd8"),
                MessageTextColor = Color.White,
                Position = ToastPosition.Bottom,
                Duration = TimeSpan.FromSeconds(2)
            };

            UserDialogs.Instance.Toast(toastConfig);
        }

        /// <summary>
        /// Same flow for the email address.
        /// </summary>
        private async Task PerformCopyEmail()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await Clipboard.SetTextAsync(Email);
            var toastConfig = new ToastConfig(AppResources.Copied)
            {
                BackgroundColor = Color.FromHex("#4f9fd8"),
                MessageTextColor = Color.White,
                Position = ToastPosition.Bottom,
                Duration = TimeSpan.FromSeconds(2)
            };

            UserDialogs.Instance.Toast(toastConfig);
        }

        #endregion
    }
}

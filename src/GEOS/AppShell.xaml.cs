/*
 * Builds the app's navigation shell: it registers the navigable pages under route names, shows the
 * signed-in user's name, job title and photo through bindings, and handles sign-out. User data
 * arrives as a percent-encoded JSON string in a MessagingCenter "UserInfos" message. The
 * UserInfosJson setter unescapes that string, and LoadUserInfos deserializes it into the UserInfo
 * field and fills NameOfUser, JobDescription and UserPhoto, whose setters raise PropertyChanged so
 * the bound views refresh. The shell is its own BindingContext. Signing out either clears stored
 * session data and swaps in a fresh AppShell, or, while impersonating, clears the impersonation
 * flag and navigates back to FirstPage with the stored username.
 */
using GEOS.Models;
using GEOS.Resources;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS
{
    public partial class AppShell : Shell, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bound user properties below; each is written only through its
        /// property setter so that PropertyChanged fires.
        /// </summary>
        private string _nameOfUser;
        private string _jobDescription;
        private ImageSource _userPhoto;
        /// <summary>
        /// Holds the JSON after percent-decoding, never the raw message text; a null message is
        /// stored as an empty string.
        /// </summary>
        private string _userInfosJson;
        /// <summary>
        /// Last deserialized user record; each new "UserInfos" message replaces it wholesale.
        /// </summary>
        private UserInfo UserInfo;

        public AppShell()
        {
            // Must run before the route registrations and bindings so the XAML-defined shell items
            // exist.
            InitializeComponent();

            //Register the routes for the pages that can be navigated to
            Routing.RegisterRoute("UnfunctionalPage", typeof(Views.UnfunctionalPage));

            // nameof yields only the simple class name, so this route is "ProfilePage". Two page
            // classes with the same name in different namespaces would map to the same route
            // string, so class names must stay unique across the Views folders.
            Routing.RegisterRoute(nameof(Views.ProfilePage), typeof(Views.ProfilePage));

            Routing.RegisterRoute(nameof(Views.ContactDetail), typeof(Views.ContactDetail));

            Routing.RegisterRoute(nameof(Views.ImpersonatePage), typeof(Views.ImpersonatePage));

            Routing.RegisterRoute(nameof(Views.CalendarPage), typeof(Views.CalendarPage));

            Routing.RegisterRoute(nameof(Views.HRM.HRMpage), typeof(Views.HRM.HRMpage));

            // The routes below are relative, so pages push them with GoToAsync("EditExpense") and
            // similar calls, on top of whichever shell item is current.
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.EditExpense), typeof(Views.HRM.Expenses.EditExpense));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.AddExpense), typeof(Views.HRM.Expenses.AddExpense));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.ExpenseManager), typeof(Views.HRM.Expenses.ExpenseManager));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.Reports.ReportsManager), typeof(Views.HRM.Expenses.Reports.ReportsManager));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.Reports.EditReport), typeof(Views.HRM.Expenses.Reports.EditReport));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.Reports.AddReport), typeof(Views.HRM.Expenses.Reports.AddReport));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.SearchExpensesPage), typeof(Views.HRM.Expenses.SearchExpensesPage));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.Reports.SendReportPage), typeof(Views.HRM.Expenses.Reports.SendReportPage));

            Routing.RegisterRoute(nameof(Views.HRM.Attendances.AttendancesManager), typeof(Views.HRM.Attendances.AttendancesManager));
            Routing.RegisterRoute(nameof(Views.HRM.Attendances.AddAttendance), typeof(Views.HRM.Attendances.AddAttendance));
            Routing.RegisterRoute(nameof(Views.HRM.Attendances.EditAttendance), typeof(Views.HRM.Attendances.EditAttendance));
            Routing.RegisterRoute(nameof(Views.HRM.Attendances.SendAttendancesRequestPage), typeof(Views.HRM.Attendances.SendAttendancesRequestPage));

            Routing.RegisterRoute(nameof(Views.HRM.Leaves.LeavesManager), typeof(Views.HRM.Leaves.LeavesManager));
            Routing.RegisterRoute(nameof(Views.HRM.Expenses.Reports.SearchReportsPage), typeof(Views.HRM.Expenses.Reports.SearchReportsPage));
            Routing.RegisterRoute(nameof(Views.HRM.Leaves.AddLeave), typeof(Views.HRM.Leaves.AddLeave));
            Routing.RegisterRoute(nameof(Views.HRM.Leaves.EditLeave), typeof(Views.HRM.Leaves.EditLeave));


            Routing.RegisterRoute(nameof(Views.HRM.Leaves.SearchLeavesPage), typeof(Views.HRM.Leaves.SearchLeavesPage));
            Routing.RegisterRoute(nameof(Views.HRM.Attendances.SearchAttendancesPage), typeof(Views.HRM.Attendances.SearchAttendancesPage));
            Routing.RegisterRoute(nameof(Views.HRM.Leaves.SendLeavesPage), typeof(Views.HRM.Leaves.SendLeavesPage));

            Routing.RegisterRoute(nameof(Views.HRM.Leaves.Summary.LeavesSummaryPage), typeof(Views.HRM.Leaves.Summary.LeavesSummaryPage));


            Routing.RegisterRoute(nameof(Views.SRM.SRMpage), typeof(Views.SRM.SRMpage));
            Routing.RegisterRoute(nameof(Views.SRM.PurchaseOrdersManager), typeof(Views.SRM.PurchaseOrdersManager));
            Routing.RegisterRoute(nameof(Views.SRM.InfoPOPage), typeof(Views.SRM.InfoPOPage));

            Routing.RegisterRoute(nameof(Views.CCM.CCMPage), typeof(Views.CCM.CCMPage));
            Routing.RegisterRoute(nameof(Views.CCM.CCatalogueManager), typeof(Views.CCM.CCatalogueManager));
            Routing.RegisterRoute(nameof(Views.CCM.DrawerManager), typeof(Views.CCM.DrawerManager));

            Routing.RegisterRoute(nameof(Views.PCM.PCMpage), typeof(Views.PCM.PCMpage));

            Routing.RegisterRoute(nameof(Views.PCM.ArticlesCataloguePage), typeof(Views.PCM.ArticlesCataloguePage));
            Routing.RegisterRoute(nameof(Views.PCM.PCMDrawerManager), typeof(Views.PCM.PCMDrawerManager));

            Routing.RegisterRoute(nameof(Views.PCM.ModulesCataloguePage), typeof(Views.PCM.ModulesCataloguePage));
            Routing.RegisterRoute(nameof(Views.PCM.Modules.ModulesDrawerManager), typeof(Views.PCM.Modules.ModulesDrawerManager));

            Routing.RegisterRoute(nameof(Views.PCM.Structures.StructuresCataloguePage), typeof(Views.PCM.Structures.StructuresCataloguePage));

            Routing.RegisterRoute(nameof(Views.PCM.Components.ComponentsCataloguePage), typeof(Views.PCM.Components.ComponentsCataloguePage));
            Routing.RegisterRoute(nameof(Views.PCM.Components.ComponentDrawerManager), typeof(Views.PCM.Components.ComponentDrawerManager));

            Routing.RegisterRoute(nameof(Views.CRM.CRMPage), typeof(Views.CRM.CRMPage));
            Routing.RegisterRoute(nameof(Views.CRM.Contacts.ContactsManager), typeof(Views.CRM.Contacts.ContactsManager));
            Routing.RegisterRoute(nameof(Views.CRM.Contacts.InfoCustomerPage), typeof(Views.CRM.Contacts.InfoCustomerPage));
            Routing.RegisterRoute(nameof(Views.CRM.Sites.SitesManager), typeof(Views.CRM.Sites.SitesManager));
            Routing.RegisterRoute(nameof(Views.CRM.CarOEM.CarOEMManager), typeof(Views.CRM.CarOEM.CarOEMManager));
            Routing.RegisterRoute(nameof(Views.CRM.Sites.SiteInfo), typeof(Views.CRM.Sites.SiteInfo));

            Routing.RegisterRoute(nameof(Views.WMS.WMSPage), typeof(Views.WMS.WMSPage));

            Routing.RegisterRoute(nameof(Views.WMS.Articles.WMS_ArticlesCatalogue), typeof(Views.WMS.Articles.WMS_ArticlesCatalogue));
            Routing.RegisterRoute(nameof(Views.WMS.Articles.WMS_ArticlesDrawerPage), typeof(Views.WMS.Articles.WMS_ArticlesDrawerPage));

            Routing.RegisterRoute(nameof(Views.WMS.Packing.BoxesInProgressManagerPage), typeof(Views.WMS.Packing.BoxesInProgressManagerPage));
            Routing.RegisterRoute(nameof(Views.WMS.Packing.BoxDrawerManager), typeof(Views.WMS.Packing.BoxDrawerManager));

            Routing.RegisterRoute(nameof(Views.TSM.TSMPage), typeof(Views.TSM.TSMPage));

            Routing.RegisterRoute(nameof(Views.TSM.Services.ServicesManager), typeof(Views.TSM.Services.ServicesManager));
            Routing.RegisterRoute(nameof(Views.TSM.Services.ServicesDrawerPage), typeof(Views.TSM.Services.ServicesDrawerPage));
            Routing.RegisterRoute(nameof(Views.TSM.Services.AddWorkLogPage), typeof(Views.TSM.Services.AddWorkLogPage));
            Routing.RegisterRoute(nameof(Views.TSM.Services.EditWorkLogPage), typeof(Views.TSM.Services.EditWorkLogPage));


            Routing.RegisterRoute(nameof(Views.TSM.Reports.TSM_ReportsManager), typeof(Views.TSM.Reports.TSM_ReportsManager));

            Routing.RegisterRoute(nameof(Views.TSM.Services.AddSparePartPage), typeof(Views.TSM.Services.AddSparePartPage));
            Routing.RegisterRoute(nameof(Views.TSM.QRModule.ModuleTSM_DrawerPage), typeof(Views.TSM.QRModule.ModuleTSM_DrawerPage));

            Routing.RegisterRoute(nameof(Views.TSM.Reports.TSM_EditReportPage), typeof(Views.TSM.Reports.TSM_EditReportPage));
            Routing.RegisterRoute(nameof(Views.TSM.Reports.TSM_SendReportPage), typeof(Views.TSM.Reports.TSM_SendReportPage));
            Routing.RegisterRoute(nameof(Views.TSM.Reports.TSM_AddReportPage), typeof(Views.TSM.Reports.TSM_AddReportPage));

            Routing.RegisterRoute(nameof(Views.APM.APMPage), typeof(Views.APM.APMPage));

            Routing.RegisterRoute(nameof(Views.APM.ActionPlans.APListManager), typeof(Views.APM.ActionPlans.APListManager));
            Routing.RegisterRoute(nameof(Views.APM.ActionPlans.AP_AddTask), typeof(Views.APM.ActionPlans.AP_AddTask));
            Routing.RegisterRoute(nameof(Views.APM.ActionPlans.AP_TaskDrawerManager), typeof(Views.APM.ActionPlans.AP_TaskDrawerManager));



            // The message payload is the sender argument itself. Assigning it to UserInfosJson
            // runs the decode-and-load path, so the header fills in whenever another part of the
            // app publishes "UserInfos".
            MessagingCenter.Subscribe<string>(this, "UserInfos", (sender) =>
            {
                UserInfosJson = sender;
            });

            // Read once per shell instance; the property raises no change notification, so the
            // binding sees only this constructor value.
            Versiion = VersionTracking.CurrentVersion;
            // Binding to the shell itself lets the flyout XAML bind directly to NameOfUser,
            // JobDescription, UserPhoto and Versiion.
            BindingContext = this;
        }

        #region UserInfos

        /// <summary>
        /// The setter both stores the value and triggers loading, so assigning the same string
        /// twice deserializes it twice.
        /// </summary>
        public string UserInfosJson
        {
            get => _userInfosJson;
            set
            {
                // Reverses percent-encoding, for example "%7B%22" becomes "{\"", so JSON that was
                // escaped for transport parses normally.
                _userInfosJson = Uri.UnescapeDataString(value ?? string.Empty);
                LoadUserInfos(_userInfosJson);
            }
        }

        public void LoadUserInfos(string jsonstr)
        {
            // Deserialization replaces the whole UserInfo object. Fields missing from the JSON
            // take their defaults.
            UserInfo = JsonConvert.DeserializeObject<UserInfo>(jsonstr);

            // DisplayName takes precedence. The first and last names are used only when it is null
            // or empty.
            if (!string.IsNullOrEmpty(UserInfo.DisplayName))
            {
                NameOfUser = UserInfo.DisplayName;
            }
            else
            {
                // String concatenation treats null as empty, so a first name "X" with no last name
                // gives "X ", and both missing gives a single space.
                NameOfUser = UserInfo.FirstName + " " + UserInfo.LastName;
            }

            // Guards against a missing JobDescription object as well as an empty title. In either
            // case the previously shown title is left unchanged rather than cleared.
            if (UserInfo.JobDescription != null && !string.IsNullOrEmpty(UserInfo.JobDescription.JobTitle))
            {
                JobDescription = UserInfo.JobDescription.JobTitle;
            }

            // PhotoToOpen must hold valid Base64 text, or Convert.FromBase64String throws before
            // UserPhoto is assigned.
            byte[] Base64Stream = Convert.FromBase64String(UserInfo.PhotoToOpen);
            // The factory creates a new MemoryStream over the same byte array on every call, so
            // the image can be loaded again after an earlier stream was consumed.
            UserPhoto = ImageSource.FromStream(() => new System.IO.MemoryStream(Base64Stream));
        }

        /// <summary>
        /// Sign-out handler with two paths chosen by the stored IsImpersonate flag. The success
        /// flag decides whether finally shows the error alert and hides the loading overlay.
        /// </summary>
        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.CloseSession);
            // Yields for 200 ms so the loading overlay can appear before the storage and
            // navigation work starts.
            await Task.Delay(200);

            // Defaults to false when the preference was never written, which sends the user down
            // the full sign-out path.
            bool isImpersonate = Preferences.Get(nameof(Settings.IsImpersonate), false);

            // Only set to true once a sign-out path has finished its navigation step; it stays
            // false on exceptions and when the impersonation username is missing.
            bool success = false;

            try
            {
                if (!isImpersonate)
                {
                    // Turns off biometric sign-in for the next launch, alongside removing the
                    // stored password.
                    Preferences.Set("BiometricData", false);

                    // Removing a key that was never stored is harmless here. Every key is
                    // attempted regardless of which ones exist.
                    SecureStorage.Remove("password");
                    SecureStorage.Remove("Json_UserShifts");
                    SecureStorage.Remove("UserAuthorizedModules");
                    SecureStorage.Remove("JobCode");
                    SecureStorage.Remove("UserInfo");

                    SecureStorage.Remove("UserID");
                    SecureStorage.Remove("IDEmployee");
                    SecureStorage.Remove("EmailUser");
                    SecureStorage.Remove("NameUser");
                    SecureStorage.Remove("UserCode");
                    SecureStorage.Remove("UserPlantLocation");
                    // Replacing MainPage with a new AppShell discards the current navigation stack
                    // and header data. It also reruns this constructor, including the route
                    // registration and the MessagingCenter subscription for the new instance.
                    SecureStorage.Remove("UsernameToRecords");

                    (Application.Current as App).MainPage = new AppShell();
                    success = true;  
                    
                    // The overlay stays up for a further second after the page swap, and then it
                    // is hidden.
                    await Task.Delay(1000);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();


                    // Returning from inside try still runs finally. success is already true there,
                    // so no alert appears.
                    return;
                }

                // Reads the username to return to, which is assumed to have been stored in secure
                // storage when impersonation began.
                string usernameToPosibleImpersonate = await SecureStorage.GetAsync("UsernameToPossibleImpersonate");

                // When the username is missing or empty, nothing is reset. success stays false, so
                // finally reports an error and hides the overlay.
                if (!string.IsNullOrEmpty(usernameToPosibleImpersonate))
                {
                    success = true;
                    // The flag is cleared before navigating, so a later sign-out takes the full
                    // clearing path.
                    Preferences.Set(nameof(Settings.IsImpersonate), false);
                    // The leading "//" makes this an absolute route to the FirstPage shell item,
                    // replacing the navigation stack. The username is passed as a query parameter.
                    await Shell.Current.GoToAsync($"//FirstPage?Username={usernameToPosibleImpersonate}");
                }          

            }
            catch (Exception ex)
            {
                // After the alert, the exception is sent to App Center. success is still false at
                // that point, so finally also runs its branch.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex);
            }
            finally
            {
                // Covers both the exception path and the missing-username path. It is the only
                // place the overlay is hidden on failure.
                if (!success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }

            }


        }

        /// <summary>
        /// Opens the support portal with BrowserLaunchMode.SystemPreferred, which uses an in-app
        /// browser tab where the platform offers one.
        /// </summary>
        private async void Support_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://helpdesk.example/servicedesk/customer/portal/1/create/19", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// App version string bound in the shell UI, set from VersionTracking.CurrentVersion in the
        /// constructor.
        /// </summary>
        public string Versiion { get; set; }

        #endregion

        #region User data

        public ImageSource UserPhoto
        {
            get { return _userPhoto; }
            set
            {
                this._userPhoto = value;
                // Raised on every assignment, even when the value is unchanged, so bound images
                // reload each time LoadUserInfos runs.
                NotifyPropertyChanged();
            }
        }

        public string NameOfUser
        {
            get { return _nameOfUser; }
            set
            {
                this._nameOfUser = value;
                NotifyPropertyChanged();
            }
        }

        public string JobDescription
        {
            get { return _jobDescription; }
            set
            {
                this._jobDescription = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region Events NotifyProperty
        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, for example
        /// "NameOfUser", so setters can call this without arguments.
        /// </summary>
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Declared on this class and listed with INotifyPropertyChanged on the type, so bindings
        /// that subscribe through that interface receive the notifications raised above.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

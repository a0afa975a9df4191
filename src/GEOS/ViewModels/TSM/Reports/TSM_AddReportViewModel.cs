/*
 * Backs a page that turns jobs handed over in secure storage into a service report and posts it to
 * the API. When the page appears, the view model reads the stored job list once and fills the
 * services list. It derives the report's date range and order fields, fetches customers for the
 * job's site, splits their contacts into requester and contact pickers, and then deletes the
 * stored list. The user may drop services, must pick a requester and may pick a contact. Saving
 * validates, posts the report, flags the services list for refresh and navigates back; a load that
 * yields no customer contacts also navigates back.
 */
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.Models.TSM.Reports;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.FirebasePushNotification;
using Acr.UserDialogs;
using System.Text.RegularExpressions;

namespace GEOS.ViewModels.TSM.Reports
{
    /// <summary>
    /// State is shared through fields: LoadFirstInfo fills the order, site and dates, and
    /// PerformSaveButton reads them to build the posted model.
    /// </summary>
    public class TSM_AddReportViewModel : GEOS.ViewModels.Common.BaseViewModel
    {
        #region Declarations

        private APIServices api;
        /// <summary>
        /// Stays null if loading fails before the customer fetch, which makes the finally block in
        /// LoadFirstInfo navigate back instead of building pickers.
        /// </summary>
        private CostumersResponse CustomersResponse;
        /// <summary>
        /// Taken from the first stored job and sent as the report's order.
        /// </summary>
        private int IdOrder;
        /// <summary>
        /// Also taken from the first job; the same site is used both to fetch customers and to post
        /// the report.
        /// </summary>
        private string TeltarexSite;

        Command backButtonPressed;

        private bool _isVisible;
        private string _remarksText;
        private EnumeratedItem _customer;
        private ObservableCollection<EnumeratedItem> _requestersList;
        private EnumeratedItem _selectedRequester;
        private ObservableCollection<EnumeratedItem> _contactsList;
        private EnumeratedItem _selectedContact;
        private ObservableCollection<EnumeratedItem> _servicesList;
        private int _servicesCount;
        private Command saveButton;
        private string _orderText;
        /// <summary>
        /// Hold dates only, with the time stripped; on save they are formatted as yyyy-MM-dd with
        /// the invariant culture.
        /// </summary>
        private DateTime? StartDate;
        private DateTime? EndDate;

        #endregion

        // ********************************************************************

        #region Constructor

        public Command<EnumeratedItem> RemoveService { get; }

        /// <summary>
        /// The requester and contact collections are created here because LoadFirstInfo only adds
        /// to them. ServicesList is left null, and OnAppearing reads that as "not loaded yet".
        /// </summary>
        public TSM_AddReportViewModel()
        {
            api = new APIServices();
            RequestersList = new ObservableCollection<EnumeratedItem>();
            ContactsList = new ObservableCollection<EnumeratedItem>();
            RemoveService = new Command<EnumeratedItem>(PerformRemoveService);

            RemarksText = "";
        }

        #endregion

        // ********************************************************************

        #region OnAppearing
        public async void OnAppearing()
        {
            // Re-read on every appearance so the impersonation label follows the current
            // preference.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            ;
            // Loads only once: after a successful load ServicesList is non-null, so coming back to
            // the page does not reload or re-fetch customers.
            if (ServicesList == null)
            {
                await LoadFirstInfo();
            }
        }
        #endregion

        private async Task LoadFirstInfo()
        {
            // Declared outside the try so the finally block can tell whether any job was read.
            JobsInfoToDisplay serviceToAccessInfo = null;
            try
            {
                await GetUserID();

                // Jobs arrive as JSON under this key; a null or empty list skips all filling and
                // leads to the navigation back in the finally block.
                string firstInfo = await Xamarin.Essentials.SecureStorage.GetAsync("TSM_ServicesToReport");
                List<JobsInfoToDisplay> servicesToReport = JsonConvert.DeserializeObject<List<JobsInfoToDisplay>>(firstInfo);


                if (servicesToReport != null && servicesToReport.Count > 0)
                {
                    // Only the first job supplies the order, customer, site, group and plant; the
                    // other jobs contribute just their titles, images and dates.
                    serviceToAccessInfo = servicesToReport[0];
                    ServicesList = new ObservableCollection<EnumeratedItem>();

                    // ParseExact throws FormatException when a date does not match this exact
                    // pattern, which sends control to the catch block.
                    DateTime minStartDate = DateTime.ParseExact(serviceToAccessInfo.StartDate, "yyyy-MM-dd HH:mm:ss", null).Date;
                    DateTime? maxEndDate = null;
                    // Seeds the maximum with the first job that has an end date, because jobs
                    // without one are skipped when the maximum is searched.
                    JobsInfoToDisplay firstWithEndDate = servicesToReport.FirstOrDefault(s => !String.IsNullOrEmpty(s.EndDate));
                    if (firstWithEndDate != null)
                    {
                        maxEndDate = (DateTime.ParseExact(firstWithEndDate.EndDate, "yyyy-MM-dd HH:mm:ss", null).Date);
                    }

                    foreach (JobsInfoToDisplay job in servicesToReport)
                    {
                        // Each service image path is built from the job's Reference, URL-encoded
                        // as reference/reference.png, and cached for one hour.
                        ServicesList.Add(new EnumeratedItem
                        {
                            Namel18N = job.Title,
                            UtilData = job.Code,
                            ImageURL = new UriImageSource
                            {
                                Uri = new System.Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(job.Reference + "/" + job.Reference + ".png")),
                                CacheValidity = TimeSpan.FromHours(1),
                            }
                        });

                        // Keeps the earliest start day: jobs starting on days 5, 3 and 8 give day
                        // 3.
                        if (minStartDate > DateTime.ParseExact(job.StartDate, "yyyy-MM-dd HH:mm:ss", null).Date)
                            minStartDate = DateTime.ParseExact(job.StartDate, "yyyy-MM-dd HH:mm:ss", null).Date;

                        // Keeps the latest end day among jobs that have one: ends of day 10, none
                        // and day 12 give day 12. If no job has an end, the maximum stays null and
                        // EndDate falls back to today.
                        if (maxEndDate.HasValue && !String.IsNullOrEmpty(job.EndDate) && maxEndDate < DateTime.ParseExact(job.EndDate, "yyyy-MM-dd HH:mm:ss", null).Date)
                            maxEndDate = (DateTime.ParseExact(job.EndDate, "yyyy-MM-dd HH:mm:ss", null).Date);
                    }
                    StartDate = minStartDate.Date;
                    EndDate = maxEndDate ?? DateTime.Now.Date;
                    TeltarexSite = serviceToAccessInfo.TeltarexSite;
                    IdOrder = serviceToAccessInfo.OfferId;
                    OrderText = serviceToAccessInfo.Offer;
                    Customer = new EnumeratedItem { ImagePath = serviceToAccessInfo.GroupCountry_Flag, Namel18N = serviceToAccessInfo.GroupCompleteInfo };
                    // Awaited last, so a failure here leaves the order fields set but
                    // CustomersResponse null.
                    CustomersResponse = await api.GetCostumers(serviceToAccessInfo.TeltarexSite);
                    // ServicesCount mirrors ServicesList.Count and is updated again whenever a
                    // service is removed.
                    ServicesCount = ServicesList.Count;

                    // Delete Secure 
                    SecureStorage.Remove("TSM_ServicesToReport");
                }
            }
            catch (Exception ex)
            {
                // Errors are sent to App Center with extra parameters before the no-connection
                // popup is shown; the finally block still runs afterwards.
                var exception = ex;
                var parameters = await SendDataToAppCenter();
                Crashes.TrackError(exception, parameters);
                PopUpNoConnection pnc = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pnc);
            }
            finally
            {
                // Runs after both success and failure. The pickers are built only when customers
                // were fetched, have contacts, and a job was read; otherwise the page is left.
                if (CustomersResponse != null && CustomersResponse.Contacts.Count > 0 && serviceToAccessInfo != null)
                {
                    foreach (Contact contact in CustomersResponse.Contacts)
                    {
                        // Group names are compared ignoring case and surrounding whitespace; each
                        // contact in the first job's group becomes a requester.
                        if (contact.Group.ToLower().Trim().Equals(serviceToAccessInfo.Group.ToLower().Trim()))
                        {
                            RequestersList.Add(new EnumeratedItem
                            {
                                Id = contact.Id,
                                ImageURL = new UriImageSource
                                {
                                    Uri = new System.Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{0}.png", contact.Gender.Id)),
                                    CacheValidity = TimeSpan.FromHours(0.5),
                                    CachingEnabled = true
                                },
                                Namel18N = contact.FirstName + " " + contact.LastName
                            });
                            // Contacts must also match the first job's plant, so every entry in
                            // ContactsList is also in RequestersList.
                            if (contact.Plant.ToLower().Trim().Equals(serviceToAccessInfo.Plant.ToLower().Trim()))
                            {
                                ContactsList.Add(new EnumeratedItem
                                {
                                    Id = contact.Id,
                                    ImageURL = new UriImageSource
                                    {
                                        Uri = new System.Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{0}.png", contact.Gender.Id)),
                                        CacheValidity = TimeSpan.FromHours(0.5),
                                        CachingEnabled = true
                                    },
                                    Namel18N = contact.FirstName + " " + contact.LastName
                                });
                            }
                        }
                    }
                    // Reveals the page content only after the pickers have been filled.
                    IsVisible = true;
                    await Task.Delay(150);
                }
                else
                {
                    // Returns to the previous page when there is nothing to report or the customer
                    // data could not be loaded.
                    await Shell.Current.GoToAsync("..");
                }
                // Called on both paths so the loading dialog is dismissed whatever the outcome.
                UserDialogs.Instance.HideLoading();
            }
        }

        #region PerformSaveButton
        /// <summary>
        /// An async void command handler, so nothing awaits it; errors from the post are handled
        /// inside the try block.
        /// </summary>
        private async void PerformSaveButton()
        {
            // Ignores taps while the view model reports itself busy.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // Validation runs before the loading dialog is shown, so a missing requester only
            // shows an alert.
            if (await CheckRequierements())
            {
                UserDialogs.Instance.ShowLoading(AppResources.Sending);
                // Yields briefly so the loading dialog can appear before the request starts.
                await Task.Delay(50);

                // Stays null if the post throws, so the finally block skips the success path.
                GenericResponse PostReponse = null;
                try
                {
                    // The contact is optional and is sent as null when none is picked; the
                    // requester is required by CheckRequierements.
                    int? contactId = null;
                    if (SelectedContact != null)
                        contactId = SelectedContact.Id;
                    // Create model to post
                    TSM_ReportModelToPost reportModelToPost = new TSM_ReportModelToPost
                    {
                        Name = "xxx",
                        IdOrder = IdOrder,
                        StartDate = StartDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        EndDate = EndDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        Remarks = RemarksText,
                        CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                        CreatorId = UserID,
                        ContactId = contactId,
                        RequesterId = SelectedRequester.Id
                    };

                    // Posts to the same site that supplied the customers.
                    PostReponse = await api.TSM_PostNewServicesReport(TeltarexSite, reportModelToPost);
                }
                catch (Exception ex)
                {
                    var exception = ex;
                    var parameters = await SendDataToAppCenter();
                    Crashes.TrackError(exception, parameters);
                    PopUpNoConnection pnc = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(pnc);
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                    // When the response is missing or reports no success, the user stays on the
                    // page with every entry intact and can try again.
                    if (PostReponse != null && PostReponse.success)
                    {
                        // SUCESS: Return to previus page (Services)
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportSuccess, AppResources.Ok);
                        // Tells the services list page to reload, since the reported jobs have
                        // changed.
                        Preferences.Set("TSM_ServicesList_NeedRefresh", true);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        /// <summary>
        /// The only rule checked is that a requester is selected; it alerts the user and returns
        /// false otherwise.
        /// </summary>
        private async Task<bool> CheckRequierements()
        {
            if (SelectedRequester == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PleaseSelectRequester, AppResources.Ok);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Asks for confirmation, then removes the chosen service from the displayed list.
        /// </summary>
        private void PerformRemoveService(EnumeratedItem item)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.YouWantRemove + " " + item.Namel18N + "?",
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = async (confirmed) =>
                {
                    if (confirmed)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        // The short waits before and after removal keep the loading dialog on
                        // screen long enough to be seen.
                        await Task.Delay(300);
                        try
                        {
                            // Matches by display title and removes only the first match, so among
                            // services with the same title the earliest is removed.
                            EnumeratedItem search = ServicesList.FirstOrDefault(s => s.Namel18N.Equals(item.Namel18N));
                            if (search != null)
                            {
                                ServicesList.Remove(search);
                                // Keeps the count in step with the list after a removal.
                                ServicesCount = ServicesList.Count;
                            }
                        }
                        catch (Exception ex)
                        {
                            var exception = ex;
                        }
                        await Task.Delay(200);
                        UserDialogs.Instance.HideLoading();
                    }
                }
            });
        }

        // ********************************************************************

        #region Commands
        public ICommand BackButtonPressed
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                return backButtonPressed ?? (backButtonPressed = new Command(PerformBackButtonPressed));
            }
        }

        /// <summary>
        /// Navigates back without saving; the stored job list was already deleted during loading.
        /// </summary>
        private async void PerformBackButtonPressed()
        {
            await Shell.Current.GoToAsync("..");
        }

        public ICommand SaveButton
        {
            get
            {
                // Also created lazily, so the same command instance is bound each time.
                return saveButton ?? (saveButton = new Command(PerformSaveButton));
            }
        }
        #endregion

        // ********************************************************************

        #region Get/Set
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public string RemarksText
        {
            get => _remarksText;
            set => SetProperty(ref _remarksText, value);
        }

        public EnumeratedItem Customer
        {
            get => _customer;
            set => SetProperty(ref _customer, value);
        }

        public ObservableCollection<EnumeratedItem> RequestersList
        {
            get => _requestersList;
            set => SetProperty(ref _requestersList, value);
        }

        public EnumeratedItem SelectedRequester
        {
            get => _selectedRequester;
            set => SetProperty(ref _selectedRequester, value);
        }

        public ObservableCollection<EnumeratedItem> ContactsList
        {
            get => _contactsList;
            set => SetProperty(ref _contactsList, value);
        }

        public EnumeratedItem SelectedContact
        {
            get => _selectedContact;
            set => SetProperty(ref _selectedContact, value);
        }

        /// <summary>
        /// Null until LoadFirstInfo finds stored jobs; OnAppearing uses that null to decide whether
        /// to load.
        /// </summary>
        public ObservableCollection<EnumeratedItem> ServicesList
        {
            get => _servicesList;
            set => SetProperty(ref _servicesList, value);
        }

        public int ServicesCount
        {
            get => _servicesCount;
            set => SetProperty(ref _servicesCount, value);
        }

        public string OrderText
        {
            get => _orderText;
            set => SetProperty(ref _orderText, value);
        }

        #endregion
    }
}

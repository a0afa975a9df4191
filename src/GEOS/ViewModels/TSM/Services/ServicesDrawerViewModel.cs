/*
 * Drives the job-detail screen of a service: Shell navigation fills Code, Plant and Country_Flag,
 * and OnAppearing then loads the service and its workflow once. LoadService builds the display
 * items through LoadTranslations_AndAnotherData, caches the information view and makes the drawer
 * visible. Tapping a drawer entry recolours the entries through AdjustDrawer and swaps ContentView
 * for the matching section view. The plus button lists the workflow transitions that start at the
 * job's current status, and a successful transition recomputes that list and updates StatusInfo.
 * When a status has changed, the back button writes it to Preferences before leaving, and an
 * UpdateJobInfo "reload" message resets the drawer and reloads everything.
 */
using DevExpress.XamarinForms.Scheduler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Effects;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.TSM.Services.DrawerViews;
using Rg.Plugins.Popup.Services;
using System.Web;

namespace GEOS.ViewModels.TSM.Services
{
    /// <summary>
    /// Shell fills these three properties from query parameters of the same names when navigating
    /// here; LoadService needs Plant and Code set before it runs, and Country_Flag becomes the
    /// customer item's image path.
    /// </summary>
    [QueryProperty(nameof(Code), "Code")]
    [QueryProperty(nameof(Plant), "Plant")]
    [QueryProperty(nameof(Country_Flag), "Country_Flag")]
    public class ServicesDrawerViewModel : BaseViewModel
    {
        #region ATTRIBUTES

        APIServices api;

        /// <summary>
        /// Null until the first successful load; OnAppearing relies on that to fetch only once.
        /// </summary>
        FindServiceResponse FindServiceResponse;
        WorkflowsResponse WorkflowsResponse;
        /// <summary>
        /// Transitions of the first workflow whose start status is the job's current status;
        /// PerformPlusBtnAction offers one action per entry, and PerformTransition rebuilds the
        /// list after each status change.
        /// </summary>
        List<Transition> TransitionsFromStatus;

        /// <summary>
        /// Information view built once per load and reused whenever drawer entry 0 is chosen again,
        /// whereas the other sections are created anew on each tap.
        /// </summary>
        ContentView InformationSection;

        #endregion

        #region PROPERTIES

        string _country_Flag;

        EnumeratedItem _customerInfo;

        /// <summary>
        /// Set by ChangeStatusInfo and never reset here; once true, the back button publishes
        /// StatusInfo before navigating away.
        /// </summary>
        bool StatusChanged;

        EnumeratedItem _jobType;
        
        EnumeratedItem _statusInfo;

        TS_FindService _service;

        string _code;

        string _plant;

        #endregion

        #region "URL's" VARIABLES

        string _drawerTitle;
        ContentView _contentView;
        bool _isVisible;

        #endregion

        #region METHODS

        public ServicesDrawerViewModel()
        {
            api = new APIServices();

            // Ids 0 to 5 are the cases handled in PerformDrawerItemTapped, and every Source ends
            // in a four-letter colour word, blue or gray, because AdjustDrawer swaps exactly the
            // last four characters.
            DrawerItems = new ObservableCollection<DrawerItem>()
            {
                new DrawerItem(){ Id = 0, Name = AppResources.Information,  Source = "ic_conn_prop_blue", IsSelected = true, ColorHTML = "#00509F"},
                new DrawerItem(){ Id = 1, Name = AppResources.WorkLog ,  Source = "ic_drawer_workLog_gray", IsSelected = false, ColorHTML = "#FF747474"},
                new DrawerItem(){ Id = 2, Name = AppResources.Comments ,  Source = "ic_drawer_comments_gray", IsSelected = false, ColorHTML = "#FF747474"},
                new DrawerItem(){ Id = 3, Name = AppResources.Parts , Source = "ic_drawer_parts_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem(){ Id = 4, Name = AppResources.Attachments ,  Source = "ic_conn_attach_gray", IsSelected = false, ColorHTML = "#FF747474"},
                new DrawerItem(){ Id = 5, Name = AppResources.ChangeLogs,  Source = "ic_drawer_changeLog_gray", IsSelected = false, ColorHTML = "#FF747474"}
            };

            DrawerTitle = AppResources.Information;

            // Only the string "reload" acts: the content is hidden, the title and selection go
            // back to the information entry, and the service is fetched again, which replaces
            // InformationSection.
            MessagingCenter.Subscribe<string>(this, "UpdateJobInfo", async (sender) =>
            {
                if (sender.Equals("reload"))
                {
                    IsVisible = false;
                    DrawerTitle = AppResources.Information;
                    await AdjustDrawer(0);
                    await LoadService();
                }
            });
        }

        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // Coming back to the page keeps the data already loaded instead of fetching it again.
            if (FindServiceResponse == null)
            {
                await GetUserID();
                await LoadService();
            }
        }

        async Task LoadService()
        {
            try
            {
                FindServiceResponse = await api.TS_FindService(Plant, Code);
                WorkflowsResponse = await api.GetWorkFlows(14);
            }
            catch (Exception error)
            {
                #region sendDataToAppCenter

                Exception e = error;
                var properties = await SendDataToAppCenter();

                Crashes.TrackError(e, properties);
                #endregion

                PopUpNoConnection popUp = new PopUpNoConnection(null, null, error);
                await PopupNavigation.Instance.PushAsync(popUp);
            }
            finally
            {
                // Either call may have thrown and left its response null, so the screen is filled
                // only when both responses and the workflow list exist; otherwise IsVisible stays
                // false and the drawer and action button remain hidden.
                if (FindServiceResponse != null && WorkflowsResponse != null && WorkflowsResponse.Workflows != null)
                {
                    // Only the first service in the response is ever shown; an empty list brings
                    // up an alert asking the user to contact support instead.
                    if (FindServiceResponse.Services.Count > 0)
                    {
                        LoadTranslations_AndAnotherData();
                        InformationSection = new View_Job_Information(this);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = InformationSection;
                        });

                        IsVisible = true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, "Incomplete information about this service, contact support please. 'support@contoso.example' ", AppResources.Ok);
                    }
                }

                // The loading dialog is hidden whether the load succeeded, failed or found no
                // service.
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        private void LoadTranslations_AndAnotherData()
        {
            // The UI language falls back to English when the item's description lacks it: a French
            // culture gives fr, and if DescriptionI18N has no fr key then en is used for every
            // localized name on this screen, status and transition names included.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!FindServiceResponse.Services[0].Item.DescriptionI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }

            //Load Info object
            CustomerInfo = new EnumeratedItem()
            {
                ImagePath = Country_Flag,
                Namel18N = FindServiceResponse.Services[0].WorkOrder.Offer.Customer.Group + " - " + FindServiceResponse.Services[0].WorkOrder.Offer.Customer.Plant
            };

            // The image URI is built from the item Reference as Reference/Reference.png,
            // URL-encoded as a whole with the slash included, and the image is cached for an hour.
            JobType = new EnumeratedItem()
            {
                ImageURL = new UriImageSource
                {
                    Uri = new Uri("https://api.contoso.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(FindServiceResponse.Services[0].Item.Reference + "/" + FindServiceResponse.Services[0].Item.Reference + ".png")),
                    CacheValidity = TimeSpan.FromHours(1),
                },
                Namel18N = FindServiceResponse.Services[0].Item.DescriptionI18N[TwoLetterISO]
            };

            //Job status obj
            if (WorkflowsResponse.Workflows[0].Transitions != null)
            {
                // Example: if the service's status Id is 3, only transitions whose StatusStart.Id
                // is 3 are kept. When the workflow has no transition list this field keeps its
                // previous value, which is null on the first load.
                TransitionsFromStatus = new List<Transition>(WorkflowsResponse.Workflows[0].Transitions.Where(t => t.StatusStart.Id == FindServiceResponse.Services[0].Status.Id));
            }

            // If the job's status has no outgoing transitions, the list is empty and no status
            // item is built from it.
            if (TransitionsFromStatus != null && TransitionsFromStatus.Count > 0)
            {
                StatusInfo = new EnumeratedItem()
                {
                    Namel18N = TransitionsFromStatus[0].StatusStart.NameI18N[TwoLetterISO],
                    ImagePath = TransitionsFromStatus[0].StatusStart.HtmlColor
                };
            }

            if (FindServiceResponse.Services[0].WorkOrder != null)
            {
                string DeliveryDate = FindServiceResponse.Services[0].WorkOrder.DeliveryDate;
                if (!string.IsNullOrEmpty(DeliveryDate))
                {
                    // Delivery dates arrive as yyyy-MM-dd and end dates as yyyy-MM-dd HH:mm:ss;
                    // both are shown as a short date in the current culture, so the time part is
                    // dropped.
                    DueDate = DateTime.ParseExact(DeliveryDate, "yyyy-MM-dd", null).ToShortDateString();
                }
            }

            string ClosingDate = FindServiceResponse.Services[0].EndDate;
            if (!string.IsNullOrEmpty(ClosingDate))
            {
                EndDate = DateTime.ParseExact(ClosingDate, "yyyy-MM-dd HH:mm:ss", null).ToShortDateString();
            }

            //Service info
            Service = FindServiceResponse.Services[0];
        }

        #region DRAWER

        private async Task AdjustDrawer(int idSelected)
        {
            try
            {
                //Change selected item
                foreach (DrawerItem item in DrawerItems)
                {
                    if (item.Id == idSelected)
                    {
                        item.IsSelected = true;
                        item.ColorHTML = "#00509F";
                        // Swaps the trailing colour word: ic_drawer_parts_gray becomes
                        // ic_drawer_parts_blue, matching how the icon names in DrawerItems are
                        // built.
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                    }
                    else
                    {
                        // Only the entry that was selected is turned gray; the other entries keep
                        // their Source unchanged.
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                            item.ColorHTML = "#FF747474";
                            item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                        }
                    }
                }
            }
            catch (Exception error)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

                #region sendDataToAppCenter

                Exception e = error;
                var properties = await SendDataToAppCenter();

                Crashes.TrackError(e, properties);
                #endregion

                // Any failure while recolouring reports the error and then navigates back out of
                // the page.
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
        }

        #endregion
        #endregion

        #region TRANSITION

        async Task PerformTransition(Transition transition)
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            GenericResponse TransitionResponse = null;

            try
            {
                TransitionResponse = await api.ChangeServiceTSMStatus(Service.Id, transition.Id, Plant,null, UserID);
            }
            catch (Exception error)
            {
                #region sendDataToAppCenter          
                Exception e = error;
                var properties = await SendDataToAppCenter();

                Crashes.TrackError(e, properties);
                #endregion
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, error);
                await PopupNavigation.Instance.PushAsync(popUp);

                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                // A non-null response counts as success. The new current status is
                // transition.StatusEnd, so the list is refilled with the workflow transitions that
                // start there: after moving from status 3 to 5, the plus button offers only
                // transitions leaving 5.
                if (TransitionResponse != null)
                {
                    //Refresh buttons with the new statuses (take of workflow the transitions from end status)
                    TransitionsFromStatus.Clear();
                    foreach (Transition t in WorkflowsResponse.Workflows[0].Transitions)
                    {
                        if (t.StatusStart.Id == transition.StatusEnd.Id)
                        {
                            TransitionsFromStatus.Add(t);
                        }
                    }

                    // Updates the status badge and marks the status as changed for the back
                    // button.
                    ChangeStatusInfo(transition.StatusEnd.Id, transition.StatusEnd.NameI18N[TwoLetterISO], transition.StatusEnd.HtmlColor);
                }

                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        #region STATUS CHANGE

        /// <summary>
        /// Change the status of Job in the service manager.
        /// </summary>
        void ChangeStatusInfo(int Id, string name, string color)
        {
            // UtilData carries the service Code next to the new status id, name and colour, and
            // this object is what SendAlertToChangeStatusInServicesManager serializes.
            StatusInfo = new EnumeratedItem()
            {
                Id = Id,
                Namel18N = name,
                ImagePath = color,
                UtilData = Code
            };

            StatusChanged = true;
        }

        /// <summary>
        /// Send alert to services manager to change the background color of job
        /// </summary>
        async Task SendAlertToChangeStatusInServicesManager()
        {
            // The status is handed on through Preferences: the JSON goes under one key and a true
            // flag under the other, and both remain set after this page closes.
            var jsonInfo = JsonConvert.SerializeObject(StatusInfo);
            Preferences.Set("jsonInfoToChangeServiceStatus", jsonInfo);
            Preferences.Set("ChangeStatusOfServiceInManagerList", true);
            await Task.Delay(100);
        }

        #endregion

        #region COMMANDS

        Command drawerItemTapped;
        private ObservableCollection<DrawerItem> _drawerItems;
        private string _dueDate;
        private string _endDate;

        Command plusBtnAction;
        Command backButtonPressed;

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                SetProperty(ref _code, value, "Code");
            }
        }

        public string Plant
        {
            get
            {
                return _plant;
            }
            set
            {
                SetProperty(ref _plant, value, "Plant");
            }
        }
        public string Country_Flag
        {
            get
            {
                return _country_Flag;
            }
            set
            {
                SetProperty(ref _country_Flag, value, "Country_Flag");
            }
        }

        #region THINGS NECESSARY TO SHOW SCREEN

        /// <summary>
        /// Customer enumerated item
        /// </summary>
        public EnumeratedItem CustomerInfo
        {
            get
            {
                return _customerInfo;
            }

            set
            {
                SetProperty(ref _customerInfo, value);
            }
        }

        public EnumeratedItem JobType
        {
            get
            {
                return _jobType;
            }

            set
            {
                SetProperty(ref _jobType, value);
            }
        }

        public EnumeratedItem StatusInfo
        {
            get
            {
                return _statusInfo;
            }

            set
            {
                SetProperty(ref _statusInfo, value);
            }
        }

        public TS_FindService Service
        {
            get
            {
                return _service;
            }

            set
            {
                SetProperty(ref _service, value);
            }
        }

        public string DrawerTitle
        {
            get
            {
                return _drawerTitle;
            }
            set
            {
                SetProperty(ref _drawerTitle, value);
            }
        }

        /// <summary>
        /// ContentView to be shown (Info, WorkLog, Comments...).
        /// </summary>
        public ContentView ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                SetProperty(ref _contentView, value);
            }
        }

        /// <summary>
        /// If false, hide drawer and action btn.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public ICommand DrawerItemTapped
        {
            get
            {
                return drawerItemTapped ??
                    (drawerItemTapped = new Command<DrawerItem>(PerformDrawerItemTapped));
            }
        }

        public ICommand PlusBtnAction
        {
            get
            {
                return plusBtnAction ??
                    (plusBtnAction = new Command(PerformPlusBtnAction));
            }
        }

        public ICommand BackButtonPressed
        {
            get
            {
                return backButtonPressed ??
                    (backButtonPressed = new Command(PerformBackButtonPressed));
            }
        }

        async void PerformDrawerItemTapped(DrawerItem item)
        {
            // Tapping the entry already shown does nothing, so its view is not rebuilt.
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                bool allOk = true;

                try
                {
                    // The drawer is recoloured before the view changes; AdjustDrawer handles its
                    // own errors, so the switch below still runs afterwards.
                    await AdjustDrawer(item.Id);

                    // The filter icon is hidden for every section and turned back on only by the
                    // comments and changelog cases.
                    if (FiltersIconVisible) FiltersIconVisible = false;

                    switch (item.Id)
                    {
                        case 0:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ContentView = InformationSection;
                            });
                            break;
                        case 1:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Null lists are replaced with empty ones on the Service itself,
                                // so the section view and later taps share the same list object.
                                if (Service.WorkLogs == null) Service.WorkLogs = new List<WorkLog_FindService>();

                                ContentView = new View_Job_WorkLog(Plant, UserID, Code, Service.WorkLogs);
                            });
                            break;
                        case 2:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (Service.UserComments == null) Service.UserComments = new List<UserComment_FindService>();

                                ContentView = new View_Job_Comments(Code, Plant, UserID, Service.UserComments);
                                FiltersIconVisible = true;
                            });
                            await Task.Delay(250);
                            break;
                        case 3:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // TwoLetterISO is passed on so the parts view uses the same
                                // language fallback as the rest of the screen.
                                ContentView = new View_Job_Parts(Plant, Code, Service.Parts, TwoLetterISO);
                            });
                            break;
                        case 4:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (Service.Item.Attachments == null) Service.Item.Attachments = new List<Models.Attachment>();

                                // The attachments view also takes the work order's Year, Code and
                                // Id, so Service.WorkOrder must be set for this case.
                                ContentView = new View_Job_Attachments(Service.Item.Attachments, Service.WorkOrder.Year, Service.WorkOrder.Code, Code, Plant, Service.WorkOrder.Id);
                            });
                            break;
                        case 5:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ContentView = new View_Job_Changelogs(Service.Changelog);
                                FiltersIconVisible = true;
                            });
                            await Task.Delay(250);
                            break;
                    }
                }
                catch (Exception error)
                {
                    #region sendDataToAppCenter

                    Exception e = error;
                    var properties = await SendDataToAppCenter();

                    Crashes.TrackError(e, properties);
                    #endregion

                    allOk = false;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }

                // The title follows the tapped entry only when the switch finished without an
                // exception.
                if (allOk)
                {
                    DrawerTitle = item.Name;
                }

                await Task.Delay(250);
                UserDialogs.Instance.HideLoading();
            }
        }

        public async void PerformBackButtonPressed()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // Preferences are written only if a transition succeeded during this visit.
            if (StatusChanged)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                await SendAlertToChangeStatusInServicesManager();
            }

            await Shell.Current.GoToAsync("..");
        }

        private void PerformPlusBtnAction()
        {
            // IsVisible is false until a load succeeds, so no actions are offered before
            // TransitionsFromStatus is built.
            if (GetBusyStatus() == BusyStatus.Busy || !IsVisible) return;

            ActionSheetConfig popup = new ActionSheetConfig();
            popup.SetTitle(AppResources.Action + ":");
            popup.SetCancel(AppResources.Cancel);
            
            // One action per transition from the current status, labelled in the screen language;
            // C# gives each foreach iteration its own transition variable, so each lambda runs the
            // transition it was listed with.
            foreach (Transition transition in TransitionsFromStatus)
            {
                popup.Add(transition.NameI18N[TwoLetterISO], async () =>
                {
                    await PerformTransition(transition);
                });
            }

            if (IsBusy) IsBusy = false;
            UserDialogs.Instance.ActionSheet(popup);
        }

        public ObservableCollection<DrawerItem> DrawerItems
        {
            get
            {
                return _drawerItems;
            }
            set
            {
                SetProperty(ref _drawerItems, value);
            }
        }

        #region FilterButton

        bool _filtersIconVisible;

        Command filterButtonTapped;

        public bool FiltersIconVisible
        {
            get
            {
                return _filtersIconVisible;
            }

            set
            {
                SetProperty(ref _filtersIconVisible, value);
            }
        }

        public ICommand FilterButtonTapped
        {
            get
            {
                return filterButtonTapped ??
                    (filterButtonTapped = new Command(PerformFilterButtonTapped));
            }
        }

        void PerformFilterButtonTapped()
        {
            if (GetBusyStatus() == BusyStatus.Busy || !IsVisible) return;

            // The filter drawer opens only while the comments or changelog section is shown, the
            // only cases that make the icon visible.
            if (FiltersIconVisible)
            {
                MessagingCenter.Send(this, "TSM_OpenFilterDrawer");
            }
        }
        #endregion

        /// <summary>
        /// Stays empty unless the loaded service has a work order with a delivery date.
        /// </summary>
        public string DueDate
        {
            get => _dueDate;
            set => SetProperty(ref _dueDate, value);
        }

        public string EndDate
        {
            get
            {
                return _endDate;
            }

            set
            {
                SetProperty(ref _endDate, value);
            }
        }

        #endregion

        #endregion
    }
}

/*
 * Runs the screen for editing one service visit report. OnAppearing triggers a single load:
 * DeserializeReport takes the report JSON out of secure storage and picks the display language,
 * then LoadInfo fills the pickers, services, work logs and parts from the report and two API
 * calls. The loaded TechnicalAssistanceReport acts as the saved baseline. CheckIfHaveChanges
 * compares remarks, requester and contact against it, and PerformSaveButton writes them back into
 * it only after the server accepts the PUT. The other commands open the report PDF, move to the
 * send page, offer workflow transitions for a local status change and request validation. Most of
 * them first check GetBusyStatus, and several also wait for IsVisible, which LoadInfo sets when
 * loading ends.
 */
#region Using Directives

using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.Models.TSM.Reports;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace GEOS.ViewModels.TSM.Reports
{
    /// <summary>
    /// View model for editing one service visit report. The report arrives as JSON in secure
    /// storage, and only remarks, requester and contact are sent back on save.
    /// </summary>
    public class TSM_EditReportViewModel : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// The report being edited. It stays null until DeserializeReport succeeds, which is how
        /// OnAppearing tells the first appearance from a later one. It also serves as the baseline
        /// that change detection and saving compare with.
        /// </summary>
        TechnicalAssistanceReport TechnicalAssistanceReport;
        /// <summary>
        /// Customer response for the report's site. It is used to build the requester and contact
        /// pickers, and GoToSendReportPage serializes it for the send page.
        /// </summary>
        CostumersResponse CustomersResponse;
        /// <summary>
        /// Fetched in LoadInfo. PerformPlusBtnAction reads the transitions of its first workflow
        /// only.
        /// </summary>
        WorkflowsResponse WorkflowsResponse;
        /// <summary>
        /// One API client, created in the constructor and shared by every server call in this view
        /// model.
        /// </summary>
        GEOS.Services.APIServices api;
        /// <summary>
        /// Running sum of work-log durations. CalculateDiffBetweenTime adds to it on each call, and
        /// nothing in this class resets it, so it holds the total of the logs processed by
        /// LoadInfo.
        /// </summary>
        TimeSpan Worklogs_TotalTime;
        #endregion

        #region Commands
        ICommand backButtonPressed;
        public ICommand BackButtonPressed
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards; the other lazily built commands follow this pattern.
                return backButtonPressed ?? (backButtonPressed = new Command(PerformBackButtonPressed));
            }
        }


        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        string _orderText;
        public string OrderText
        {
            get { return _orderText; }
            set { SetProperty(ref _orderText, value); }
        }

        string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            set { SetProperty(ref _statusText, value); }
        }

        /// <summary>
        /// Set from the status ColorHex at load, and from the end status HtmlColor after a local
        /// transition.
        /// </summary>
        string _statusHexColor;
        public string StatusHexColor
        {
            get { return _statusHexColor; }
            set { SetProperty(ref _statusHexColor, value); }
        }

        /// <summary>
        /// Editable copy of the report remarks. It is compared with the stored Remarks to detect
        /// changes and is sent unchanged in the PUT body.
        /// </summary>
        string _remarksText;
        public string RemarksText
        {
            get { return _remarksText; }
            set { SetProperty(ref _remarksText, value); }
        }

        ObservableCollection<EnumeratedItem> _servicesList;
        public ObservableCollection<EnumeratedItem> ServicesList
        {
            get { return _servicesList; }
            set { SetProperty(ref _servicesList, value); }
        }

        /// <summary>
        /// Assigned once, after all items are processed, from the size of ServicesList.
        /// </summary>
        int _servicesCount;
        public int ServicesCount
        {
            get { return _servicesCount; }
            set { SetProperty(ref _servicesCount, value); }
        }

        /// <summary>
        /// LoadInfo replaces this collection with a new, sorted instance instead of adding to the
        /// one created in the constructor.
        /// </summary>
        ObservableCollection<WorkLogToDisplay> _workLogsList;
        public ObservableCollection<WorkLogToDisplay> WorkLogsList
        {
            get { return _workLogsList; }
            set { SetProperty(ref _workLogsList, value); }
        }

        int _workLogsCount;
        public int WorkLogsCount
        {
            get { return _workLogsCount; }
            set { SetProperty(ref _workLogsCount, value); }
        }

        ObservableCollection<Parts_FindService> _partsList;
        public ObservableCollection<Parts_FindService> PartsList
        {
            get { return _partsList; }
            set { SetProperty(ref _partsList, value); }
        }

        int _partsCount;
        public int PartsCount
        {
            get { return _partsCount; }
            set { SetProperty(ref _partsCount, value); }
        }

        /// <summary>
        /// Stays null when the report has no requester or its requester is not in the filtered
        /// list. On save, the id then falls back to the stored requester.
        /// </summary>
        EnumeratedItem _selectedRequester;
        public EnumeratedItem SelectedRequester
        {
            get { return _selectedRequester; }
            set { SetProperty(ref _selectedRequester, value); }
        }

        /// <summary>
        /// Unlike the requester, an empty selection is sent as a null ContactId on save, with no
        /// fallback to the stored contact.
        /// </summary>
        EnumeratedItem _selectedContact;
        public EnumeratedItem SelectedContact
        {
            get { return _selectedContact; }
            set { SetProperty(ref _selectedContact, value); }
        }

        string _headIconImage;
        public string HeadIconImage
        {
            get { return _headIconImage; }
            set { SetProperty(ref _headIconImage, value); }
        }

        /// <summary>
        /// Assigned only at the end of LoadInfo, after IsVisible is set and a short pause.
        /// </summary>
        string _sendIconImage;
        public string SendIconImage
        {
            get { return _sendIconImage; }
            set { SetProperty(ref _sendIconImage, value); }
        }

        ICommand saveButton;
        public ICommand SaveButton
        {
            get
            {
                return saveButton ?? (saveButton = new Command(PerformSaveButton));
            }
        }

        ICommand sendReport;
        public ICommand SendReport
        {
            get
            {
                return sendReport ?? (sendReport = new Command(PerformSendReport));
            }
        }

        ICommand deleteButton;
        public ICommand DeleteButton
        {
            get
            {
                return deleteButton ?? (deleteButton = new Command(PerformDeleteButton));
            }
        }

        /// <summary>
        /// Holds the label and the formatted total of all shown logs, and is set only when there is
        /// at least one log.
        /// </summary>
        string _workLogsTotalTimeString;
        public string WorkLogsTotalTimeString
        {
            get { return _workLogsTotalTimeString; }
            set { SetProperty(ref _workLogsTotalTimeString, value); }
        }

        /// <summary>
        /// Built in the constructor rather than lazily like the other commands.
        /// </summary>
        public Command OpenPDF { get; }
        ICommand plusBtnAction;
        public ICommand PlusBtnAction
        {
            get
            {
                return plusBtnAction ?? (plusBtnAction = new Command(PerformPlusBtnAction));
            }
        }

        /// <summary>
        /// Contacts of the customer's group; ContactsList is always a subset of it.
        /// </summary>
        ObservableCollection<EnumeratedItem> _requestersList;
        public ObservableCollection<EnumeratedItem> RequestersList
        {
            get { return _requestersList; }
            set { SetProperty(ref _requestersList, value); }
        }

        ObservableCollection<EnumeratedItem> _contactsList;
        public ObservableCollection<EnumeratedItem> ContactsList
        {
            get { return _contactsList; }
            set { SetProperty(ref _contactsList, value); }
        }


        ICommand validateCommand;
        public ICommand ValidateCommand
        {
            get
            {
                return validateCommand ?? (validateCommand = new Command(PerformValidateFunction));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// All bound collections start empty and non-null, so the page can bind before any data
        /// arrives. The log total starts at zero.
        /// </summary>
        public TSM_EditReportViewModel()
        {
            api = new GEOS.Services.APIServices();
            ServicesList = new ObservableCollection<EnumeratedItem>();
            WorkLogsList = new ObservableCollection<WorkLogToDisplay>();
            PartsList = new ObservableCollection<Parts_FindService>();
            RequestersList = new ObservableCollection<EnumeratedItem>();
            ContactsList = new ObservableCollection<EnumeratedItem>();
            OpenPDF = new Command(PerformOpenPDF);
            Worklogs_TotalTime = new TimeSpan();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on every appearance. It refreshes the impersonation label and awaits GetUserID each
        /// time, but loads the report only while none is held.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            await GetUserID();
            // The report is read only on the first appearance; returning to this page keeps the
            // in-memory copy, including edits made since.
            if (TechnicalAssistanceReport == null)
            {
                // Reached only on the first appearance, or after an earlier load left the report
                // null.
                await DeserializeReport();
            }
        }

        /// <summary>
        /// A missing or empty stored value counts as a failure, the same as an exception. On
        /// failure the user gets an alert, the loading dialog is hidden and the page navigates
        /// back. On success the display language is chosen before LoadInfo runs, because LoadInfo
        /// builds every translated name with it.
        /// </summary>
        private async Task DeserializeReport()
        {
            bool error = false;
            try
            {
                string JsonReport = await SecureStorage.GetAsync("jsonServiceReport_toEdit");
                if (!string.IsNullOrEmpty(JsonReport))
                {
                    TechnicalAssistanceReport = JsonConvert.DeserializeObject<TechnicalAssistanceReport>(JsonReport);
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported together with the key values from SendDataToAppCenter
                // before the load is marked as failed.
                Dictionary<string, string> keyValues = await SendDataToAppCenter();
                Crashes.TrackError(ex, keyValues);
                error = true;
            }
            finally
            {
                // The stored report is removed only after a successful read, so a failed attempt
                // leaves it in secure storage for another try.
                if (!error)
                {
                    // Removing the key means a later instance of this page will not find the same
                    // report again.
                    SecureStorage.Remove("jsonServiceReport_toEdit");
                    // Two-letter code of the current UI culture, for example "es" for Spanish. It
                    // selects the key in each DescriptionI18N and NameI18N dictionary.
                    TwoLetterISO = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    // If the first item's article has no description in the UI language, the whole
                    // screen falls back to "en". Only item 0 is checked; later articles or
                    // parts lacking the chosen key show another available description in LoadInfo.
                    if (TechnicalAssistanceReport.Items != null && TechnicalAssistanceReport.Items.Count > 0 && TechnicalAssistanceReport.Items[0].Article != null && !TechnicalAssistanceReport.Items[0].Article.DescriptionI18N.ContainsKey(TwoLetterISO)) { TwoLetterISO = "en"; }
                    // LoadInfo catches its own exceptions, so HideLoading on the next line still
                    // runs after a load error.
                    await LoadInfo();
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        private async Task LoadInfo()
        {
            try
            {
                // The page title shows the report code.
                Title = TechnicalAssistanceReport.Code;
                // The workflows are requested with a fixed argument, and the result is kept for
                // the action sheet.
                WorkflowsResponse = await api.GetWorkFlows(13);

                // Customers are looked up by the report's site.
                CustomersResponse = await api.GetCostumers(TechnicalAssistanceReport.TeltarexSite);
                // Requester and contact lists are filled only when both responses are present and
                // there is at least one contact; otherwise the pickers stay empty.
                if (CustomersResponse != null && CustomersResponse.Contacts.Count > 0 && WorkflowsResponse != null)
                {
                    // Each contact is checked against the group first and then against the plant,
                    // so one contact can produce two entries that share the same Id.
                    foreach (GEOS.Models.Contact contact in CustomersResponse.Contacts)
                    {
                        // Contacts of the customer's group become requesters; of those, only ones
                        // also in the customer's plant become contacts, so every contact is also a
                        // requester. Comparison ignores case and surrounding spaces.
                        if (contact.Group.ToLower().Trim().Equals(TechnicalAssistanceReport.Order.Customer.Group.Name.ToLower().Trim()))
                        {
                            // The avatar is chosen by the contact's gender id and cached for half
                            // an hour.
                            RequestersList.Add(new EnumeratedItem()
                            {
                                Id = contact.Id,
                                ImageURL = new UriImageSource()
                                {
                                    Uri = new Uri($"https://api.geos.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{contact.Gender.Id}.png"),
                                    CacheValidity = TimeSpan.FromHours(0.5),
                                    CachingEnabled = true
                                },
                                Namel18N = contact.FirstName + " " + contact.LastName,
                            });
                            if (contact.Plant.ToLower().Trim().Equals(TechnicalAssistanceReport.Order.Customer.Plant.Name.ToLower().Trim()))
                            {
                                ContactsList.Add(new EnumeratedItem()
                                {
                                    Id = contact.Id,
                                    ImageURL = new UriImageSource()
                                    {
                                        Uri = new Uri($"https://api.geos.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{contact.Gender.Id}.png"),
                                        CacheValidity = TimeSpan.FromHours(0.5),
                                        CachingEnabled = true
                                    },
                                    Namel18N = contact.FirstName + " " + contact.LastName,
                                });
                            }
                        }

                    }
                    if (TechnicalAssistanceReport.Requester != null)
                    {
                        // Selection stays null when the stored requester is not among the filtered
                        // list, and CheckIfHaveChanges then treats the requester as unchanged.
                        SelectedRequester = RequestersList.FirstOrDefault(r => r.Id == TechnicalAssistanceReport.Requester.Id);
                    }

                    if (TechnicalAssistanceReport.Contact != null)
                    {
                        // Matching is by Id only. The entry found is the one built from
                        // CustomersResponse, not the stored Contact object.
                        SelectedContact = ContactsList.FirstOrDefault(c => c.Id == TechnicalAssistanceReport.Contact.Id);
                    }
                }

                // With no status, StatusText and StatusHexColor keep their defaults.
                if (TechnicalAssistanceReport.Status != null)
                {
                    StatusText = TechnicalAssistanceReport.Status.NameTranslated;
                    StatusHexColor = TechnicalAssistanceReport.Status.ColorHex;
                }
                RemarksText = TechnicalAssistanceReport.Remarks;
                OrderText = TechnicalAssistanceReport.Order.Code;

                // Logs from every item are collected here so that they can be sorted together
                // afterwards rather than item by item.
                List<WorkLogToDisplay> WorkLogConsolidated = new List<WorkLogToDisplay>();

                foreach (TARItem item in TechnicalAssistanceReport.Items)
                {
                    if (item.Article != null)
                    {
                        // Each item with an article becomes one service entry. It shows the
                        // translated description, keeps the reference in UtilData and uses an
                        // image looked up by the URL-encoded reference.
                        ServicesList.Add(new EnumeratedItem()
                        {
                            Namel18N = NameInLanguage(item.Article.DescriptionI18N),
                            UtilData = item.Article.Reference,
                            ImageURL = new UriImageSource()
                            {
                                Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(item.Article.Reference + "/" + item.Article.Reference + ".png")),
                                CacheValidity = TimeSpan.FromHours(1),
                            }
                        });
                    }
                    if (item.WorkLogs != null)
                    {
                        foreach (WorkLog_FindService itemLog in item.WorkLogs)
                        {
                            // Logs without a creator are skipped entirely, so their time never
                            // reaches the total. The null checks on Creator inside the initializer
                            // are therefore always true at this point.
                            if (itemLog != null && itemLog.Creator != null)
                            {
                                // Times appear as short time and short date in the current
                                // culture, or "-" when missing. StartTime and EndTime must match
                                // the exact pattern, otherwise ParseExact throws and the catch in
                                // LoadInfo stops the rest of the load. TotalTime comes from
                                // CalculateDiffBetweenTime, which also adds to Worklogs_TotalTime.
                                // Date keeps the raw start string for sorting.
                                WorkLogConsolidated.Add(new WorkLogToDisplay()
                                {
                                    EmployeeName = itemLog.Creator != null ? itemLog.Creator.FullName : "",
                                    UserId = itemLog.Creator != null ? itemLog.Creator.Id : 0,
                                    TimeIn = string.IsNullOrEmpty(itemLog.StartTime) ? "-" : DateTime.ParseExact(itemLog.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                                    TimeOut = string.IsNullOrEmpty(itemLog.EndTime) ? "-" : DateTime.ParseExact(itemLog.EndTime, "yyyy-MM-dd HH:mm:ss", null).ToShortTimeString(),
                                    TotalTime = CalculateDiffBetweenTime(itemLog),
                                    Date = itemLog.StartTime,
                                    DateToDisplay = string.IsNullOrEmpty(itemLog.StartTime) ? "-" : DateTime.ParseExact(itemLog.StartTime, "yyyy-MM-dd HH:mm:ss", null).ToShortDateString(),
                                    EmployeePhoto = itemLog.Creator != null ? new UriImageSource() { Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + itemLog.Creator.LinkedEmployee.Code + ".png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = false } : null
                                });
                            }
                        }
                    }
                    if (item.Parts != null)
                    {
                        // Parts are copied into new objects that carry the translated description
                        // and an image, using .jpg where services use .png.
                        foreach (Parts_FindService part in item.Parts)
                        {
                            // Parts with zero or negative quantity are not listed, so PartsCount
                            // counts only used parts.
                            if (part.Quantity > 0)
                                PartsList.Add(
                                new Parts_FindService()
                                {
                                    Reference = part.Reference,
                                    DescriptionTranslated = NameInLanguage(part.DescriptionI18N),
                                    ImageSource = new UriImageSource()
                                    {
                                        Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?Filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(part.Reference + "/" + part.Reference + ".jpg")),
                                        CacheValidity = TimeSpan.FromHours(1),
                                    },
                                    Quantity = part.Quantity
                                });
                        }
                    }
                }

                // Count, list and total text are only set when at least one log exists; with none
                // they keep their constructor defaults (empty collection, zero, null string).
                if (WorkLogConsolidated.Count > 0)
                {
                    // Ordering parses Date again with the exact pattern; a log whose StartTime
                    // is empty sorts first. The total shown was summed during the per-log loop,
                    // not from this sorted list.
                    WorkLogsList = new ObservableCollection<WorkLogToDisplay>(WorkLogConsolidated.OrderBy(w => string.IsNullOrEmpty(w.Date) ? DateTime.MinValue : DateTime.ParseExact(w.Date, "yyyy-MM-dd HH:mm:ss", null)));
                    // The count comes from the sorted collection, which has the same number of
                    // entries as WorkLogConsolidated.
                    WorkLogsCount = WorkLogsList.Count;
                    // For example, logs of 1:30 and 0:45 leave Worklogs_TotalTime at 2:15, which
                    // TimeSpanToString formats after the label.
                    WorkLogsTotalTimeString = AppResources.TotalTime + ": " + TimeSpanToString(Worklogs_TotalTime);
                }

                // Both counts are set even when they are zero.
                ServicesCount = ServicesList.Count;
                PartsCount = PartsList.Count;

            }
            catch (Exception ex)
            {
                // Anything already added to the lists before the exception stays on screen.
                Dictionary<string, string> keyValues = await SendDataToAppCenter();
                Crashes.TrackError(ex, keyValues);
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                // The page is revealed even after a failure, and IsVisible is what later enables
                // sending and status changes.
                IsVisible = true;
                // Sending keys off IsVisible, so it becomes possible on the line above, before the
                // send icon appears.
                await Task.Delay(100);
                SendIconImage = "sendReport.png";
            }
        }

        /// <summary>
        /// With no changes the page leaves at once. Otherwise the user must confirm; answering No
        /// keeps the page and its edits.
        /// </summary>
        private async void PerformBackButtonPressed()
        {
            if (!CheckIfHaveChanges())
            {
                await Shell.Current.GoToAsync("..");
                return;
            }
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.UnsavedData,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Alert,
                OnAction = async (confirmed) => {
                    if (confirmed)
                        await Shell.Current.GoToAsync("..");
                }
            });
        }

        private async void PerformSaveButton()
        {
            // GetBusyStatus returning 0 means another action is in progress; every command in this
            // class bails out on it.
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                // A busy state makes the tap do nothing, with no message.
                return;
            }
            if (!CheckIfHaveChanges())
            {
                // No request is sent when nothing differs from the baseline.
                await App.Current.MainPage.DisplayAlert("", AppResources.NoChanges, AppResources.Ok);
                return;
            }
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Saving);
                await Task.Delay(100);
                // Name and dates are copied from the stored report, and only remarks, requester
                // and contact reflect the edits. Example: with no requester selected and a stored
                // requester with id 5, RequesterId is 5; with neither, it is 0. ModificationDate
                // uses the invariant culture and minute precision.
                TSM_ReportModelToPUT ReportToPut = new TSM_ReportModelToPUT()
                {
                    Name = TechnicalAssistanceReport.Name,
                    StartDate = TechnicalAssistanceReport.StartDate,
                    EndDate = TechnicalAssistanceReport.EndDate,
                    Remarks = RemarksText,
                    RequesterId = SelectedRequester?.Id ?? TechnicalAssistanceReport.Requester?.Id ?? 0,
                    ContactId = SelectedContact?.Id,
                    ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                    ModifierId = UserID
                };
                // The PUT is addressed by the report's site and Id.
                GenericResponse response = await api.TSM_EditTAR(TechnicalAssistanceReport.TeltarexSite, TechnicalAssistanceReport.Id, ReportToPut);

                // The local copy is updated only on a successful response, so CheckIfHaveChanges
                // keeps reporting changes after a failed save.
                if (response != null && response.success)
                {
                    // Writing the edits back makes CheckIfHaveChanges return false until the next
                    // edit. Requester and Contact are replaced by objects holding only the Id, so
                    // the other contact fields of the local copy are dropped.
                    TechnicalAssistanceReport.Remarks = RemarksText;
                    if (SelectedContact != null)
                    {
                        TechnicalAssistanceReport.Contact = new GEOS.Models.Contact()
                        {
                            Id = SelectedContact.Id
                        };
                    }
                    if (SelectedRequester != null)
                    {
                        TechnicalAssistanceReport.Requester = new GEOS.Models.Contact()
                        {
                            Id = SelectedRequester.Id
                        };
                    }

                    // No message is shown when the response is null or unsuccessful; the loading
                    // dialog still closes in finally.
                    await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportEditedSuccess, AppResources.Ok);
                    // Flag read elsewhere so the report list reloads after an edit.
                    Xamarin.Essentials.Preferences.Set("TSM_Reports_NeedRefresh", true);
                }
            }
            catch (Exception ex)
            {
                // Network and server exceptions end here, are reported, and open the no-connection
                // popup.
                Dictionary<string, string> keyValues = await SendDataToAppCenter();
                Crashes.TrackError(ex, keyValues);
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                // Runs on success, on failure and on the unsuccessful-response path.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// A selection counts as changed when an item is picked and the report had none stored
        /// or a different one.
        /// Remarks compare with ordinal string equality, so null and empty differ.
        /// </summary>
        private bool CheckIfHaveChanges()
        {
            // Example: a stored requester 5 with a selected requester 7 counts as changed. A
            // stored requester 5 with no selection does not, because only a non-null selection is
            // compared.
            if ((SelectedRequester != null && (TechnicalAssistanceReport.Requester == null || SelectedRequester.Id != TechnicalAssistanceReport.Requester.Id)) || (SelectedContact != null && (TechnicalAssistanceReport.Contact == null || SelectedContact.Id != TechnicalAssistanceReport.Contact.Id)) || !string.Equals(RemarksText, TechnicalAssistanceReport.Remarks))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Going on after the confirmation does not save. The selected requester and contact ids
        /// still reach the send page through the route, but edited remarks are not passed.
        /// </summary>
        private void PerformSendReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Sending is ignored until loading has finished and made the page visible.
            if (IsVisible)
            {
                if (CheckIfHaveChanges())
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.UnsavedData,
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) => {
                            if (confirmed)
                                GoToSendReportPage();
                        }
                    });
                }
                else
                {
                    GoToSendReportPage();
                }
            }
        }

        /// <summary>
        /// The send page receives the order JSON, site, report id, code and the selected requester
        /// and contact ids. Ids are 0 when nothing is selected.
        /// </summary>
        private async void GoToSendReportPage()
        {
            // This method shows the loading dialog but never hides it.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            // Customer data is handed to the send page through secure storage, not the route,
            // presumably because it can be large; with no contacts nothing is written, so any
            // earlier value under that key remains.
            if (CustomersResponse != null && CustomersResponse.Contacts.Count > 0)
            {
                // The whole customer response, contacts included, is stored as JSON under a key
                // separate from the route.
                string jsonContact = JsonConvert.SerializeObject(CustomersResponse);
                await SecureStorage.SetAsync("CustomersInfo_ToSendTSMReport", jsonContact);
            }

            string jsonOrder = JsonConvert.SerializeObject(TechnicalAssistanceReport.Order); // Serializar el objeto
            // The order JSON travels as a query parameter, so characters that would break the
            // route are escaped first; the receiving page must reverse this.
            jsonOrder = ReplaceSpecialCharactersToSerialize(jsonOrder);

            // Only the order JSON goes through ReplaceSpecialCharactersToSerialize; the code and
            // the other values are interpolated as they are.
            await Shell.Current.GoToAsync($"TSM_SendReportPage?OrderString={jsonOrder}&TeltarexSite={TechnicalAssistanceReport.TeltarexSite}&" +
                                            $"TAR_Id={TechnicalAssistanceReport.Id}&" +
                                            $"TAR_Code={TechnicalAssistanceReport.Code}&" +
                                            $"RequesterId={SelectedRequester?.Id ?? 0}&" +
                                            $"ContactId={SelectedContact?.Id ?? 0}");

        }

        private async void PerformDeleteButton()
        {
            await App.Current.MainPage.DisplayAlert("", "Not functional yet.", AppResources.Ok);
        }

        /// <summary>
        /// The download URL is built from the API base URL plus the report id and site. The
        /// response is copied into memory and handed to the PDF plugin, which saves it as the
        /// report name with .pdf and opens it inside the app.
        /// </summary>
        private async void PerformOpenPDF()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Declared before the try so that the catch can pass the full URL on.
            string pdfURL = api.GetURLString();
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                HttpClient client = api.GetClient();
                // The query parameters carry the report id and its site.
                pdfURL += $"TechnicalService/Orders/Reports/Download?IdTechnicalAssistanceReport={ TechnicalAssistanceReport.Id}&PlantOwner={ TechnicalAssistanceReport.TeltarexSite}";
                // A 400 response throws from GetStreamAsync and is routed below to the missing-PDF
                // check by matching the exception message text exactly.
                Stream STREAM = await client.GetStreamAsync(pdfURL);

                // An unreadable stream gets a plain message and is not reported to crash tracking.
                if (STREAM.CanRead)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await STREAM.CopyToAsync(ms);
                        await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(TechnicalAssistanceReport.Name + ".pdf", "application/pdf", ms, PDFOpenContext.InApp);
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred while trying open pdf, please try again or contact support.", AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // The match depends on the exact wording of the HttpClient exception message, so
                // any change in that text sends a 400 to the generic error popup instead.
                if (ex.Message.Equals($"Response status code does not indicate success: 400 (Bad Request)."))
                {
                    // A 400 response is passed to CheckIfPDFNotExist with the client and the exact
                    // URL that failed.
                    await CommonFunctions.CheckIfPDFNotExist(api, pdfURL);
                }
                else
                {
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                    // For errors other than a 400, the popup is pushed before the error is
                    // reported.
                    Dictionary<string, string> keyValues = await SendDataToAppCenter();
                    Crashes.TrackError(ex, keyValues);
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Does nothing while busy or before loading has finished. With no workflows, the sheet
        /// shows only the title and Cancel.
        /// </summary>
        private void PerformPlusBtnAction()
        {
            if (GetBusyStatus() == BusyStatus.Busy || !IsVisible)
            {
                return;
            }
            // Offers only transitions of the first workflow whose start status equals the report's
            // current status, labelled in the current UI language.
            ActionSheetConfig config = new ActionSheetConfig();
            // Cancel has no action, so dismissing the sheet changes nothing.
            config.SetTitle(AppResources.Action + ":");
            config.SetCancel(AppResources.Cancel, null);
            if (WorkflowsResponse?.Workflows != null && WorkflowsResponse.Workflows.Any())
            foreach (Transition transition in WorkflowsResponse.Workflows[0].Transitions)
            {
                // The match uses status ids only, against the report's current Status.Id.
                if (transition.StatusStart.Id == TechnicalAssistanceReport.Status.Id)
                {
                    // Each lambda captures the transition from its own iteration of the foreach,
                    // so every option applies its own transition. The label is looked up by
                    // TwoLetterISO.
                    config.Add(transition.NameI18N[TwoLetterISO], async () =>
                    {
                        await ChangeTARStatus(transition);
                    });
                }
            }
            // Clears the busy flag presumably set by GetBusyStatus so the chosen action's own
            // GetBusyStatus check can pass.
            if (IsBusy)
            {
                // Runs before the sheet opens, so the chosen action starts with IsBusy cleared.
                IsBusy = false;
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>
        /// Guarded like the other commands, so a transition chosen while the page is busy or not
        /// yet visible is ignored.
        /// </summary>
        private async Task ChangeTARStatus(Transition transition)
        {
            if (GetBusyStatus() == BusyStatus.Busy || !IsVisible)
            {
                return;
            }
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);
            // The status change is applied only to the local report and displayed values; nothing
            // here sends it to the server.
            try
            {
                // Only the Id of the status object changes; its NameTranslated and ColorHex keep
                // their old values, while the displayed text and colour come from the end status.
                // Later transition lookups use the new Id.
                TechnicalAssistanceReport.Status.Id = transition.StatusEnd.Id;
                StatusText = transition.StatusEnd.NameI18N[TwoLetterISO];
                StatusHexColor = transition.StatusEnd.HtmlColor;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> keyValues = await SendDataToAppCenter();
                Crashes.TrackError(ex, keyValues);
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Three outcomes are possible: the wrong status gives a status message, a missing
        /// permission gives a permission message, and otherwise the validation request is sent.
        /// </summary>
        private async void PerformValidateFunction()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Validation is allowed only from one specific status and requires a specific
            // permission id from the stored permission list.
            if (TechnicalAssistanceReport.Status.Id == 77)
            {
                // The stored permission text goes through ReplaceSpecialCharactersToDeserialize
                // before parsing, as the reverse of the escaping used when it was stored.
                string permissionsList = await SecureStorage.GetAsync("TSM_UserPermissions");
                List<ModulePermission> permissions = JsonConvert.DeserializeObject<List<ModulePermission>>(ReplaceSpecialCharactersToDeserialize(permissionsList));

                if (permissions != null && permissions.Any(p => p.Id == 126))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Validating);
                    await Task.Delay(100);

                    GenericResponse response = null;

                    try
                    {
                        // Builds a comma-separated part number list with a trailing comma, e.g.
                        // "A1,B2,"; items without a part number are left out, and with none the
                        // string is empty.
                        string equiments = "";
                        // Items are checked in their stored order, so the list follows the
                        // report's item order.
                        foreach (var item in TechnicalAssistanceReport.Items)
                        {
                            if (!string.IsNullOrEmpty(item.Partnumber))
                            {
                                equiments += item.Partnumber + ",";
                            }
                        }
                        var apiServices = api;
                        var teltarexSite = TechnicalAssistanceReport.TeltarexSite;
                        var equipment = equiments;
                        // Username comes from secure storage, not from the UserID used on save.
                        var username = await SecureStorage.GetAsync("UsernameToRecords");
                        // The request carries the site, the part number list and the username. The
                        // report id is not sent.
                        response = await apiServices.TSM_Validate(teltarexSite, equipment, username);

                    }
                    catch (Exception ex)
                    {
                        Dictionary<string, string> keyValues = await SendDataToAppCenter();
                        Crashes.TrackError(ex, keyValues);
                        PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                    }
                    finally
                    {
                        // Hidden before the success alert, so the alert never appears over the
                        // loading dialog.
                        UserDialogs.Instance.HideLoading();
                        // TSM_Validate gives a response only when its success flag is set; it
                        // tells the user itself why a validation was refused.
                        if (response != null)
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ValidateReport_Success, AppResources.Ok);
                        }
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("", AppResources.YouDontHavePermission, AppResources.Ok);
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert("", AppResources.StatusDontAllowValidate, AppResources.Ok);
            }

        }

        #endregion

        #region aux

        /// <summary>
        /// Both times must be present. Otherwise it returns an empty string and the total is
        /// unchanged. Example: 08:00:00 to 09:30:00 gives a 1:30 span, which is returned formatted
        /// and added to Worklogs_TotalTime. Each call adds again, so calling it twice for one log
        /// counts that log twice. An end before the start gives a negative span, which also lowers
        /// the total.
        /// </summary>
        public string CalculateDiffBetweenTime(WorkLog_FindService log)
        {
            if (!string.IsNullOrEmpty(log.StartTime) && !string.IsNullOrEmpty(log.EndTime))
            {
                DateTime date1 = DateTime.ParseExact(log.StartTime, "yyyy-MM-dd HH:mm:ss", null);
                DateTime date2 = DateTime.ParseExact(log.EndTime, "yyyy-MM-dd HH:mm:ss", null);
                TimeSpan diff = date2.Subtract(date1);

                Worklogs_TotalTime += date2.Subtract(date1);
                return TimeSpanToString(diff);
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}

/*
 * Shows the signed-in employee's expense reports for a chosen date range, one currency at a time.
 * OnAppearing resolves the user and employee IDs and then calls LoadReports. LoadReports fetches
 * the reports, all currencies and GetWorkFlows(5), adds display text to each report, sorts them
 * newest first and builds the currency picker. Choosing a currency fills ReportsToDisplay and the
 * totals. Changing StartDate or EndDate refetches when the new date falls outside the range last
 * loaded, and otherwise rebuilds the picker from memory. A long press turns on multi-select, where
 * the header button deletes the checked reports, detaching their expenses first if the user asks;
 * other pages receive data as JSON through SecureStorage or a query string.
 */
namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    using Xamarin.CommunityToolkit.Helpers;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Collections.ObjectModel;
    using GEOS.Services;
    using GEOS.ViewModels.Common;
    using System.Linq;
    using Acr.UserDialogs;
    using System.Threading.Tasks;
    using Plugin.Fingerprint.Abstractions;
    using Plugin.Fingerprint;
    using GEOS.Models;
    using GEOS.Views;
    using Microsoft.AppCenter.Crashes;
    using GEOS.Resources;
    using Xamarin.Essentials;
	using Rg.Plugins.Popup.Services;
	using Newtonsoft.Json;
    public class ReportsManagerViewModel : BaseViewModel
    {   
        APIServices api;
        /// <summary>
        /// Last fetched reports response. It stays null until the first LoadReports call assigns
        /// it, so the StartDate setter ignores changes made before then.
        /// </summary>
        ReportsResponse AllReports;
        /// <summary>
        /// First workflow returned by GetWorkFlows(5). Its transitions supply the status colour and
        /// the localized status name of each report.
        /// </summary>
        public Workflow WorkFlow5 { get; set; }
        public WorkflowsResponse WorkflowsResponse;
        /// <summary>
        /// Every currency the server returned. The picker offers only those used by reports in
        /// range, but PerformNewReport passes this whole list to the new-report page.
        /// </summary>
        CurrencysResponse Currencys;
        public UserExpenses AllExpenses;
        /// <summary>
        /// Every fetched report, sorted by creation time with the newest first. DisplayReportsList
        /// filters it by currency and dates, and RemoveReports deletes from it; once it is empty,
        /// the screen reloads in full.
        /// </summary>
        public List<ReportModel> OrderedReports = new List<ReportModel>();
        /// <summary>
        /// Set by callers that already show the loading dialog, so DisplayReportsList skips showing
        /// it again and skips its own 250 ms wait. DisplayReportsList clears it in its finally
        /// block.
        /// </summary>
        bool IsLoading = false;

        bool _selectAll;
        /// <summary>
        /// Select-all switch for multi-select mode. True marks every visible report as selected and
        /// false clears them all; leaving multi-select through LongPressActive sets it to false.
        /// </summary>
        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                _ = SetProperty(ref _selectAll, value);
                if (value)
                {
                    SelectAllReports();
                    return;
                }
                UnselectReports();
            }
        }

        /// <summary>
        /// Text made of the Total label, the summed amounts and tips, and the currency symbol.
        /// DisplayReportsList and RemoveReports set it.
        /// </summary>
        string _totalAll;
        public string TotalAll
        {
            get { return _totalAll; }
            set
            {
                _ = SetProperty(ref _totalAll, value);
            }
        }

        /// <summary>
        /// True while StartDate is after EndDate. Both date setters raise it and return before any
        /// fetch, and clear it once the range is valid again.
        /// </summary>
        bool _errorDates;
        public bool ErrorDates
        {
            get { return _errorDates; }
            set
            {
                _ = SetProperty(ref _errorDates, value);
            }
        }

        /// <summary>
        /// The date range of the last successful fetch, including fetches that returned no
        /// reports.
        /// </summary>
        DateTime MinDateLoaded;
        /// <summary>
        /// An EndDate later than this value makes the EndDate setter fetch again.
        /// </summary>
        DateTime MaxDateLoaded;
        DateTime _startDate;
        /// <summary>
        /// After the first load, a new start date is checked against EndDate, saved in
        /// SecureStorage and applied. For example, with 1 Jan to 30 Jun loaded, moving the start to
        /// 1 Mar only rebuilds the picker from memory. Moving it to a December before 1 Jan calls
        /// LoadReports for the wider range.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _ = SetProperty(ref _startDate, value);
                // A value set before any fetch has completed, such as the one from
                // CheckSavedStartDate, is only stored.
                if (AllReports != null)
                {
                    if (value > EndDate)
                    {
                        ErrorDates = true;
                        return;
                    }
                    if (ErrorDates)
                    {
                        ErrorDates = false;
                    }
                    // Saved as yyyy-MM-dd, the format CheckSavedStartDate parses. The write is not
                    // awaited.
                    _ = Xamarin.Essentials.SecureStorage.SetAsync("SelectedStartDate_ExpenseReportsManager", value.ToString("yyyy-MM-dd"));
                    // A start earlier than the loaded range needs reports the app does not hold,
                    // so the whole fetch runs again with the new range.
                    if (value < MinDateLoaded)
                    {
                        // A setter cannot await, so the reload is queued on the main thread.
                        // LoadReports or DisplayReportsList hides the loading dialog later.
                        Device.BeginInvokeOnMainThread(async () =>
                          {
                              UserDialogs.Instance.ShowLoading(AppResources.Loading);
                              IsLoading = true;
                              await LoadReports();
                          });
                        return;
                    }
                    else if (value >= MinDateLoaded)
                    {
                        // The narrower range is already in memory. LoadCurrenciesPicker rebuilds
                        // the picker from the reports created between StartDate and EndDate.
                        Device.BeginInvokeOnMainThread(async () =>
                          {
                              UserDialogs.Instance.ShowLoading(AppResources.Loading);
                              await Task.Delay(100);
                              IsLoading = true;
                              await LoadCurrenciesPicker();
                              if (CurrenciesList.Count > 0)
                              {
                                  // Reuses the currency chosen last time if it is still offered,
                                  // and otherwise takes the first one by code. Setting
                                  // CurrSelected runs DisplayReportsList, which hides the dialog.
                                  CurrencyItem curr = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_ReportsManager", 0));
                                  if (curr != null)
                                  {
                                      CurrSelected = curr;
                                  }
                                  else
                                  {
                                      CurrSelected = CurrenciesList[0];
                                  }
                                  if (!HaveReports)
                                  {
                                      HaveReports = true;
                                  }
                              }
                              else
                              {
                                  // No report in range has a known currency, so the empty state
                                  // shows. The dialog is hidden here because no currency is set
                                  // and DisplayReportsList does not run.
                                  HaveReports = false;
                                  UserDialogs.Instance.HideLoading();
                              }
                          });
                    }
                }
            }
        }

        DateTime _endDate;
        /// <summary>
        /// Works like StartDate for the end of the range, but it is guarded by IsReady instead of
        /// AllReports and the value is not saved. OnAppearing sets it to today while IsReady is
        /// false, so that assignment does nothing else.
        /// </summary>
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _ = SetProperty(ref _endDate, value);
                if (IsReady)
                {
                    if (value < StartDate)
                    {
                        ErrorDates = true;
                        return;
                    }
                    if (ErrorDates)
                    {
                        ErrorDates = false;
                    }
                    // An end after MaxDateLoaded covers days not fetched yet. For example, with
                    // data loaded up to 30 Jun, picking 5 Jul refetches, while picking 20 Jun
                    // filters locally.
                    if (value > MaxDateLoaded)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                          {
                              UserDialogs.Instance.ShowLoading(AppResources.Loading);
                              IsLoading = true;
                              await LoadReports();
                          });
                        return;
                    }
                    else if (value <= MaxDateLoaded)
                    {
                        // Rebuilds the picker from memory, as the matching branch in StartDate
                        // does.
                        Device.BeginInvokeOnMainThread(async () =>
                          {
                              UserDialogs.Instance.ShowLoading(AppResources.Loading);
                              await Task.Delay(100);
                              IsLoading = true;
                              await LoadCurrenciesPicker();
                              if (CurrenciesList.Count > 0)
                              {
                                  CurrencyItem curr = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_ReportsManager", 0));
                                  if (curr != null)
                                  {
                                      CurrSelected = curr;
                                  }
                                  else
                                  {
                                      CurrSelected = CurrenciesList[0];
                                  }
                                  if (!HaveReports)
                                  {
                                      HaveReports = true;
                                  }
                              }
                              else
                              {
                                  HaveReports = false;
                                  UserDialogs.Instance.HideLoading();
                              }
                          });
                    }
                }
            }
        }

        /// <summary>
        /// The list the view shows. DisplayReportsList and RemoveReports change it in place, and
        /// the instance stays the one created in the constructor.
        /// </summary>
        ObservableCollection<ReportModel> _reportsToDisplay;
        public ObservableCollection<ReportModel> ReportsToDisplay
        {
            get { return _reportsToDisplay; }
            set
            {
                _ = SetProperty(ref _reportsToDisplay, value);
            }
        }

        /// <summary>
        /// LoadCurrenciesPicker clears it and then replaces it with a new collection.
        /// </summary>
        ObservableCollection<CurrencyItem> _currenciesList;
        public ObservableCollection<CurrencyItem> CurrenciesList
        {
            get { return _currenciesList; }
            set
            {
                _ = SetProperty(ref _currenciesList, value);
            }
        }

        CurrencyItem _currSelected;
        /// <summary>
        /// A non-null value rebuilds the visible list, stores its Id in Preferences for the next
        /// picker rebuild, and ends multi-select. LoadCurrenciesPicker assigns null while clearing,
        /// and the setter ignores that value.
        /// </summary>
        public CurrencyItem CurrSelected
        {
            get { return _currSelected; }
            set
            {
                _ = SetProperty(ref _currSelected, value);
                if (value != null)
                {
                    DisplayReportsList();
                    Preferences.Set("CurrSelected_ReportsManager", value.Id);
                    if (LongPressActive)
                    {
                        // Leaving multi-select this way also clears SelectAll and every selection
                        // on the visible reports.
                        LongPressActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Badge text for the picker, set only when more than one currency is in range. Counts
        /// above 9 show as 9+.
        /// </summary>
        string _numberCurrencys;
        public string NumberCurrencys
        {
            get { return _numberCurrencys; }
            set
            {
                _ = SetProperty(ref _numberCurrencys, value);
            }
        }

        bool _moreThanOneCurrency;
        public bool MoreThanOneCurrency
        {
            get { return _moreThanOneCurrency; }
            set
            {
                _ = SetProperty(ref _moreThanOneCurrency, value);
            }
        }

        bool _isReady;
        /// <summary>
        /// False from OnAppearing until LoadReports has built the screen. EndDate handling and the
        /// header search button depend on it.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _ = SetProperty(ref _isReady, value);
            }
        }

        public bool _noReports;
        public bool NoReports
        {
            get { return _noReports; }
            set
            {
                _ = SetProperty(ref _noReports, value);
            }
        }

        bool _haveReports;
        /// <summary>
        /// Setting this also sets NoReports to the opposite value, so the view can bind to either
        /// state.
        /// </summary>
        public bool HaveReports
        {
            get { return _haveReports; }
            set
            {
                _ = SetProperty(ref _haveReports, value);
                NoReports = !value;
            }
        }

        Command newReport;
        public ICommand NewReport => newReport ?? (newReport = new Command(PerformNewReport));

        Command longPressCommand;
        public ICommand LongPressCommand => longPressCommand ?? (longPressCommand = new Command(LongPress));
        bool _longPressActive;
        /// <summary>
        /// Multi-select mode. Turning it on hides the New button and turns the header icon into a
        /// delete basket. Turning it off clears all selections through SelectAll and restores the
        /// search icon. PerformHeadButtonAction chooses its action from the same flag.
        /// </summary>
        public bool LongPressActive
        {
            get { return _longPressActive; }
            set
            {
                _ = SetProperty(ref _longPressActive, value);
                if (value)
                {
                    ButtonNewVisible = false;
                    IconHeadBar = "ic_deleteBasket.png";
                    return;
                }
                SelectAll = false;
                ButtonNewVisible = true;
                IconHeadBar = "ic_search.png";
            }
        }

        bool _buttonNewVisible;
        public bool ButtonNewVisible
        {
            get { return _buttonNewVisible; }
            set
            {
                _ = SetProperty(ref _buttonNewVisible, value);
            }
        }

        string _iconHeadBar;
        public string IconHeadBar
        {
            get { return _iconHeadBar; }
            set
            {
                _ = SetProperty(ref _iconHeadBar, value);
            }
        }

        Command headButtonAction;
        public ICommand HeadButtonAction => headButtonAction ?? (headButtonAction = new Command(PerformHeadButtonAction));
        Command cancelCommand;
        public ICommand CancelCommand => cancelCommand ?? (cancelCommand = new Command(CancelLongPress));

        public Command<ReportModel> ReportTapped { get; }

        string _reportsCount;
        public string ReportsCount
        {
            get { return _reportsCount; }
            set
            {
                _ = SetProperty(ref _reportsCount, value);
            }
        }


        public string FormatDate { get; set; }

        /// <summary>
        /// Starts CheckSavedStartDate without awaiting it, so StartDate may be assigned after the
        /// constructor returns. No reports are fetched until OnAppearing runs.
        /// </summary>
        public ReportsManagerViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            CheckSavedStartDate();
            api = new APIServices();
            CurrenciesList = new ObservableCollection<CurrencyItem>();
            ReportsToDisplay = new ObservableCollection<ReportModel>();
            OrderedReports = new List<ReportModel>();
            ReportTapped = new Command<ReportModel>(PerformReportTapped);
        }

        /// <summary>
        /// Resets the screen and runs a full load each time the page appears; deletions also call
        /// it to reload. The ID lookups are awaited first because GetReports is passed IDEmployee.
        /// </summary>
        public async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);
            // Tells DisplayReportsList that the loading dialog is already shown.
            IsLoading = true;

            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // IsReady goes false first, so the EndDate assignment below does not start a fetch of
            // its own.
            IsReady = false;
            LongPressActive = false;
            ButtonNewVisible = false;
            EndDate = DateTime.Today;
            await GetUserID();
            await GetIDEmployee();
            await LoadReports();
        }

        /// <summary>
        /// Awaits the reports for StartDate to EndDate, then all currencies, then GetWorkFlows(5),
        /// one after the other. Any exception shows the no-connection popup and is sent to App
        /// Center with extra data.
        /// </summary>
        async Task LoadReports()
        {
            bool fetched = false;
            try
            {
                // Cleared before the fetch, so a failed fetch leaves no old reports in the list.
                OrderedReports.Clear();
                var report = await api.GetReports(IDEmployee, StartDate.ToString("yyyy-MM-dd"), EndDate.ToString("yyyy-MM-dd"));
                AllReports = report;
                Currencys = await api.GetAllCurrencys();
                WorkflowsResponse = await api.GetWorkFlows(5);
                fetched = true;
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // The finally block also runs after a caught error. It only builds the screen when
                // this fetch brought all three responses. Otherwise it navigates back, so a failed
                // fetch leaves the page.
                if (fetched && AllReports != null && Currencys != null && WorkflowsResponse != null)
                {
                    // The response must hold at least one workflow. WorkFlow5 is set before the
                    // status lookups below read it.
                    WorkFlow5 = WorkflowsResponse.Workflows[0];
                    // Must run before ReturnStatusName, which indexes NameI18N with TwoLetterISO.
                    Get2LettersISO();
                    // The loaded range changes only here, after a complete fetch, so the date
                    // setters compare against the last successful fetch.
                    MinDateLoaded = StartDate;
                    MaxDateLoaded = EndDate;
                    if (AllReports.ExpenseReports.Count > 0)
                    {
                        foreach (ReportModel rep in AllReports.ExpenseReports)
                        {
                            // CreationDate must be in yyyy-MM-dd HH:mm form, because ParseExact
                            // throws a FormatException on any other form.
                            rep.DateToDisplay = DateTime.ParseExact(rep.CreationDate, "yyyy-MM-dd HH:mm", null).ToShortDateString();
                            rep.HtmlStatusColor = ReturnHTMLStatusColor(rep.Status.Id);
                            rep.StatusName = ReturnStatusName(rep.Status.Id);
                            // Both end days count. A report from the 1st to the 3rd of a month
                            // gives a difference of 2 days, plus 1, shown as 3 with the Days
                            // label; a one-day report uses the singular label.
                            int days = (DateTime.ParseExact(rep.EndDate, "yyyy-MM-dd", null) - DateTime.ParseExact(rep.StartDate, "yyyy-MM-dd", null)).Days + 1;
                            rep.NumberDays = days == 1 ? string.Format("{0} {1}", days, AppResources.Day) : string.Format("{0} {1}", days, AppResources.Days);
                            if (rep.Expenses != null)
                            {
                                double sumAmounts = 0;
                                foreach (ExpenseClassInReport exp in rep.Expenses)
                                {
                                    // Tips count toward the total. Amounts of 10 and 5 with one
                                    // tip of 2 give 17.
                                    sumAmounts = sumAmounts + exp.Amount + exp.Tip;
                                }
                                rep.NumberExpenses = rep.Expenses.Count == 1 ? string.Format("{0} {1}", rep.Expenses.Count, AppResources.Expense) : string.Format("{0} {1}", rep.Expenses.Count, AppResources.Expenses);
                                rep.TotalMoney = ConvertIsDecimalOrNot(sumAmounts) + rep.Currency.Symbol;
                                // TotalAmount keeps the raw number next to the formatted
                                // TotalMoney text.
                                rep.TotalAmount = sumAmounts;
                            }
                            else
                            {
                                rep.NumberExpenses = "0 " + AppResources.Expenses;
                                rep.TotalMoney = ConvertIsDecimalOrNot(0) + rep.Currency.Symbol;
                                rep.TotalAmount = 0;
                            }
                        }
                        // Parses CreationDate again to use as the sort key, newest first.
                        OrderedReports = AllReports.ExpenseReports.OrderByDescending(rep => DateTime.ParseExact(rep.CreationDate, "yyyy-MM-dd HH:mm", null)).ToList();
                        // The picker offers only currencies of reports inside the current range.
                        await LoadCurrenciesPicker();
                        if (CurrenciesList.Count > 0)
                        {
                            CurrencyItem curr = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_ReportsManager", 0));
                            if (curr != null)
                            {
                                CurrSelected = curr;
                            }
                            else
                            {
                                CurrSelected = CurrenciesList[0];
                            }
                            // Also sets NoReports to false.
                            HaveReports = true;
                        }
                        else
                        {
                            // Reports exist, but none in range matched a known currency, so
                            // nothing can be listed and the error alert shows instead.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        }
                    }
                    else
                    {
                        // An empty range shows the empty state. No currency is chosen and
                        // DisplayReportsList does not run, so the dialog is hidden here.
                        HaveReports = false;
                        UserDialogs.Instance.HideLoading();
                    }
                    // Reached for both empty and non-empty results. It turns on EndDate handling
                    // and the New button.
                    IsReady = true;
                    ButtonNewVisible = true;
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Rebuilds CurrenciesList from the reports created between StartDate and EndDate, with one
        /// entry per currency Id found in Currencys, sorted by code. For example, reports in EUR,
        /// USD and EUR, where only the USD report is out of range, give a single EUR entry and
        /// MoreThanOneCurrency false.
        /// </summary>
        async Task LoadCurrenciesPicker()
        {
            try
            {
                CurrenciesList.Clear();
                // The CurrSelected setter ignores null, so clearing it here refreshes nothing.
                CurrSelected = null;
                // AllReports must already be set, because the guard checks only its
                // ExpenseReports.
                if (Currencys != null && Currencys.Currencies != null && AllReports.ExpenseReports != null)
                {
                    List<CurrencyItem> CurrenciesUsed = new List<CurrencyItem>();
                    foreach (ReportModel report in AllReports.ExpenseReports)
                    {
                        // Currency Ids already added are skipped, so each currency appears at most
                        // once.
                        if (!CurrenciesUsed.Any(c => c.Id == report.Currency.Id))
                        {
                            // Only the day part of CreationDate is compared, so both bounds
                            // include their whole day.
                            if (StartDate.Date <= DateTime.ParseExact(report.CreationDate, "yyyy-MM-dd HH:mm", null).Date)
                            {
                                if (EndDate.Date >= DateTime.ParseExact(report.CreationDate, "yyyy-MM-dd HH:mm", null).Date)
                                {
                                    Currency curr = Currencys.Currencies.FirstOrDefault(c => c.Id == report.Currency.Id);
                                    // A report whose currency is missing from Currencys is left
                                    // out of the picker, and DisplayReportsList can then never
                                    // show that report.
                                    if (curr != null)
                                    {
                                        CurrenciesUsed.Add(new CurrencyItem
                                        {
                                            Id = curr.Id,
                                            Code = curr.Code,
                                            Image = "flag_" + curr.Code,
                                            Name = curr.Code,
                                            Symbol = curr.Symbol,
                                        });
                                    }
                                }
                            }
                        }
                    }
                    // A new collection replaces the old one instead of refilling it.
                    CurrenciesList = new ObservableCollection<CurrencyItem>(CurrenciesUsed.OrderBy(c => c.Code));
                    if (CurrenciesList.Count > 1)
                    {
                        MoreThanOneCurrency = true;
                        // For example, 12 currencies show 9+ and 3 currencies show 3.
                        if (CurrenciesList.Count > 9)
                        {
                            NumberCurrencys = "9+";
                        }
                        else
                        {
                            NumberCurrencys = string.Format("{0}", CurrenciesList.Count);
                        }
                    }
                    else
                    {
                        MoreThanOneCurrency = false;
                    }
                }
            }
            finally
            {
                // The 150 ms pause runs at the end of every call, even when building the list
                // throws.
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Fills ReportsToDisplay with the reports in the selected currency created within the date
        /// range, keeping the newest-first order of OrderedReports. It also sums their amounts and
        /// tips into TotalAll and sets ReportsCount. For example, two EUR reports of 40 and 12.5
        /// give the Total label, the formatted 52.5, the EUR symbol and Count: 2. Any exception is
        /// reported, shown in an alert and followed by navigation back.
        /// </summary>
        async void DisplayReportsList()
        {
            // Returns at once when GetBusyStatus reports Busy, leaving the list and the dialog as
            // they were.
            if (GetBusyStatus() == BusyStatus.Busy) { return; }
            // Callers that set IsLoading already show the dialog and have waited themselves.
            if (!IsLoading)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(250);
            }
            try
            {
                ReportsToDisplay.Clear();
                double sumTotal = 0;
                foreach (ReportModel rep in OrderedReports)
                {
                    if (rep.Currency.Id == CurrSelected.Id)
                    {
                        if (StartDate.Date <= DateTime.ParseExact(rep.CreationDate, "yyyy-MM-dd HH:mm", null).Date)
                        {
                            if (EndDate.Date >= DateTime.ParseExact(rep.CreationDate, "yyyy-MM-dd HH:mm", null).Date)
                            {
                                double sumAmounts = 0;
                                if (rep.Expenses != null)
                                {
                                    foreach (ExpenseClassInReport exp in rep.Expenses)
                                    {
                                        sumAmounts = sumAmounts + exp.Amount + exp.Tip;
                                    }
                                }
                                // Each displayed report starts unselected, so a rebuild drops any
                                // earlier multi-select choices.
                                rep.IsSelected = false;
                                ReportsToDisplay.Add(rep);
                                sumTotal = sumTotal + sumAmounts;
                            }
                        }
                    }
                }
                // Reads CurrSelected again here, so it must still be non-null.
                TotalAll = AppResources.Total + " " + ConvertIsDecimalOrNot(sumTotal) + CurrSelected.Symbol;
                ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count());
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Clears IsLoading for the next call and hides the dialog, whichever caller opened
                // it.
                await Task.Delay(250);
                IsLoading = false;
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Outside multi-select, opens the tapped report for editing; in multi-select the tap does
        /// nothing here. The report goes to the EditReport route as JSON under a SecureStorage key.
        /// </summary>
        public async void PerformReportTapped(ReportModel report)
        {
            if (GetBusyStatus() == BusyStatus.Busy) { return; }
            if (!LongPressActive)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                if (report.Expenses != null)
                {
                    foreach (ExpenseClassInReport expense in report.Expenses)
                    {
                        // This blanks Remarks on the same expense objects held in OrderedReports,
                        // not on a copy.
                        expense.Remarks = "";
                    }
                }
                var expense_json = JsonConvert.SerializeObject(report);
                await SecureStorage.SetAsync("jsonReport_ToEditReport", expense_json);
                await Shell.Current.GoToAsync("EditReport");
            }
        }

        /// <summary>
        /// Fetches the user's expenses and stores those not linked to any report as JSON in
        /// SecureStorage. It then opens AddReport with every known currency passed as JSON in the
        /// query string.
        /// </summary>
        async void PerformNewReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy) { return; }

            // The assignment inside the call also sets the inherited Title to the loading text.
            UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
            try
            {
                var expense = await api.GetExpensesOfUser(IDEmployee);
                AllExpenses = expense;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
            }
            finally
            {
                // AllExpenses keeps its earlier value when this fetch fails, so navigation can
                // still go ahead with those expenses.
                if (AllExpenses != null)
                {
                    List<Expense> availableExp = new List<Expense>();
                    foreach (Expense exp in AllExpenses.Expenses)
                    {
                        if (exp.LinkedReport == null) { availableExp.Add(exp); }
                    }
                    string availableExp_json = "";
                    // With no unlinked expenses the key is not written, so any value stored
                    // earlier stays.
                    if (availableExp.Count > 0)
                    {
                        availableExp_json = JsonConvert.SerializeObject(availableExp);
                        availableExp_json = ReplaceSpecialCharactersToSerialize(availableExp_json);
                        await SecureStorage.SetAsync("jsonExpenses_ToNewReport", availableExp_json);
                    }
                    var newCurrList = new List<CurrencyItem>();
                    // Uses Currencys from the last LoadReports, which covers all currencies and
                    // not only those in range.
                    foreach (var curr in Currencys.Currencies)
                    {
                        newCurrList.Add(new CurrencyItem
                        {
                            Id = curr.Id,
                            Code = curr.Code,
                            Image = "flag_" + curr.Code,
                            Name = curr.Code,
                            Symbol = curr.Symbol,
                        });
                    }
                    var currs_json = JsonConvert.SerializeObject(newCurrList);
                    await Shell.Current.GoToAsync($"AddReport?JsonCurrencys={currs_json}");
                }
            }
        }

        /// <summary>
        /// Restores the saved start date, but never further back than six months. For example, a
        /// saved date eight months ago is replaced by today minus six months, while one two months
        /// ago is kept. With nothing saved, the default is also six months back.
        /// </summary>
        private async void CheckSavedStartDate()
        {
            string savedDate = await Xamarin.Essentials.SecureStorage.GetAsync("SelectedStartDate_ExpenseReportsManager");
            if (savedDate == null)
            {
                StartDate = DateTime.Today.AddMonths(-6).Date;
            }
            else
            {
                DateTime date = DateTime.ParseExact(savedDate, "yyyy-MM-dd", null).Date;
                if (date > DateTime.Today.AddMonths(-6).Date)
                {
                    StartDate = date;
                }
                else
                {
                    StartDate = DateTime.Today.AddMonths(-6).Date;
                }
            }
        }

        /// <summary>
        /// Turns on multi-select with a 250 ms vibration, and does nothing if it is already on. The
        /// help dialog keeps appearing until the user presses its cancel button, labelled Don't
        /// show again, which sets LongPressAlert.
        /// </summary>
        void LongPress()
        {
            if (!LongPressActive)
            {
                Vibration.Vibrate(250);
                if (!Preferences.Get("LongPressAlert", false))
                {
                    // Confirm is not awaited, so the mode switches while the dialog is still open.
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Message = AppResources.MultiSelectionActive,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) =>
                        {
                            if(!confirmed)
                            {
                                Preferences.Set("LongPressAlert", true);
                            }
                        }
                    });
                }
                LongPressActive = true;
            }
        }

        /// <summary>
        /// In multi-select, counts the selected visible reports and asks before deleting them; for
        /// example, three checked reports give a message ending in 3. Otherwise it opens the search
        /// page with the reports currently shown.
        /// </summary>
        async void PerformHeadButtonAction()
        {
            if (GetBusyStatus() == BusyStatus.Busy) { return; }

            if (LongPressActive)
            {
                int count = 0;
                foreach (ReportModel r in ReportsToDisplay)
                {
                    if (r.IsSelected)
                    {
                        count++;
                    }
                }
                if (count > 0)
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Message = string.Format("{0} {1}", AppResources.PretendRemoveReports, count),
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        Title = AppResources.Delete,
                        OnAction = (confirmed) =>
                        {
                            if (confirmed)
                            {
                                CheckIfReportsHaveExpensesAssociated();
                            }
                        }
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.SelectReportsToRemove, AppResources.Ok);
                }
            }
            else
            {
                // Before the first load finishes, the button only shows the no-reports alert.
                // After that, an empty list does nothing.
                if (IsReady)
                {
                    if (ReportsToDisplay.Count > 0)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(100);
                        // Only the filtered list for the current currency and dates is passed on.
                        var reports_json = JsonConvert.SerializeObject(ReportsToDisplay);
                        await SecureStorage.SetAsync("jsonReports_ToSearchReports", reports_json);
                        await Shell.Current.GoToAsync("SearchReportsPage");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoReports, AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// If any selected report still holds expenses, the user chooses between Keep, which
        /// detaches the expenses before deleting, and Delete. With no such report, deletion starts
        /// directly.
        /// </summary>
        private async void CheckIfReportsHaveExpensesAssociated()
        {
            bool haveExpenses = false;
            foreach (ReportModel report in ReportsToDisplay)
            {
                if (report.IsSelected)
                {
                    if(report.Expenses != null && report.Expenses.Count > 0)
                    {
                        haveExpenses = true;
                        // One selected report with expenses is enough to ask the question.
                        break;
                    }
                }
            }
            if (haveExpenses)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.Warning_ReportIncludedExpenses,
                    OkText = AppResources.Keep,
                    CancelText = AppResources.Delete,
                    Title = AppResources.Alert,
                    OnAction = async (answer) =>
                    {
                        // The OK button is labelled Keep, so true means keep the expenses.
                        if (answer)
                        {
                            await KeepTheExpenses_ofReports();
                        }
                        else
                        {
                            await RemoveReports();
                        }
                    }
                });
            }
            else
            {
                await RemoveReports();
            }
        }

        /// <summary>
        /// Saves each selected report that has expenses with an empty ExpenseIdList, which detaches
        /// the expenses before the report is deleted. It stops at the first null response or
        /// exception. On failure it shows an alert, reloads through OnAppearing and deletes
        /// nothing.
        /// </summary>
        private async Task KeepTheExpenses_ofReports()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);
            bool fail = false;
            try
            {
                foreach (ReportModel rep in ReportsToDisplay)
                {
                    if (rep.IsSelected)
                    {
                        if (rep.Expenses != null && rep.Expenses.Count > 0)
                        {
                            // Every field is copied from the current report except the expense
                            // list, the modification time in invariant yyyy-MM-dd HH:mm and the
                            // modifier.
                            EditReportModel editReportModel = new EditReportModel()
                            {
                                ExpenseIdList = new List<int>(),
                                Name = rep.Name,
                                ReasonId = rep.Reason.Id,
                                CompanyId = rep.Company.Id,
                                Advances = rep.Advances,
                                StartDate = rep.StartDate,
                                EndDate = rep.EndDate,
                                CurrencyId = rep.Currency.Id,
                                Remarks = rep.Remarks,
                                ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                                ModifierId = UserID
                            };
                            var response = await api.EditReport(editReportModel, rep.Id);
                            // A null response counts as a failure and stops the loop. Reports
                            // already edited stay edited on the server.
                            if (response == null)
                            {
                                fail = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                fail = true;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                if (fail)
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.Error_tryingRemoveExpensesFromReport, AppResources.Ok);
                    OnAppearing();
                }
                else
                {
                    // Reached only when every edit succeeded.
                    await RemoveReports();
                }
            }
        }

        /// <summary>
        /// Deletes each selected visible report on the server, one call at a time, then drops the
        /// deleted ones from ReportsToDisplay and OrderedReports. The first exception shows the
        /// popup and stops further deletes, but reports deleted before it are still removed
        /// locally.
        /// </summary>
        public async Task RemoveReports()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Deleting);
            List<int> reportsToRemove = new List<int>();
            foreach (ReportModel report in ReportsToDisplay)
            {
                if (report.IsSelected)
                {
                    try
                    {
                        // A false result leaves the report in both lists without any message.
                        if (await api.DeleteReport(report.Id, DateAndTimeNowToSring(DateTime.Now), UserID))
                            reportsToRemove.Add(report.Id);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                        PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(popUp);
                        break;
                    }
                }
            }
            // Removal waits until after the loop, because removing from ReportsToDisplay while
            // enumerating it throws InvalidOperationException.
            foreach (var rep in reportsToRemove)
            {
                ReportModel toRemove = ReportsToDisplay.Where(x => x.Id == rep).FirstOrDefault();
                ReportsToDisplay.Remove(toRemove);
                ReportModel toRemove2 = OrderedReports.Where(x => x.Id == rep).FirstOrDefault();
                OrderedReports.Remove(toRemove2);
            }

            // With no report left in any currency, OnAppearing reloads everything, including the
            // picker and the empty state.
            if (OrderedReports.Count == 0)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                OnAppearing();
            }
            else
            {
                // Otherwise the total is recomputed from the reports still visible. For example,
                // reports of 10, 20 and 5 with the 20 one deleted leave 15. The symbol comes from
                // the first remaining report, which is in the selected currency.
                if(ReportsToDisplay.Count > 0)
                {
                    double sumTotal = 0;
                    foreach (ReportModel rep in ReportsToDisplay)
                    {
                        if (rep.Expenses != null)
                        {
                            foreach (ExpenseClassInReport exp in rep.Expenses)
                            {
                                sumTotal = sumTotal + exp.Amount + exp.Tip;
                            }
                        }
                    }
                    TotalAll = AppResources.Total + " " + ConvertIsDecimalOrNot(sumTotal) + ReportsToDisplay[0].Currency.Symbol;
                }
                else
                {
                    TotalAll = AppResources.Total + "  0";
                }
                ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count());
            }
            // Leaving multi-select also resets SelectAll.
            LongPressActive = false;
            UserDialogs.Instance.HideLoading();
        }

        void SelectAllReports()
        {
            foreach (ReportModel rep in ReportsToDisplay)
            {
                rep.IsSelected = true;
            }
        }

        void UnselectReports()
        {
            foreach (ReportModel rep in ReportsToDisplay)
            {
                if (rep.IsSelected)
                {
                    rep.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Clears the selection and leaves multi-select with a vibration. It does nothing while
        /// GetBusyStatus reports Busy.
        /// </summary>
        void CancelLongPress()
        {
            if (GetBusyStatus() == BusyStatus.Busy) { return; }
            UnselectReports();
            Vibration.Vibrate(250);
            LongPressActive = false;

        }

        /// <summary>
        /// Picks the language for status names: the current culture's two-letter code, or en when
        /// the first transition's start status has no name in that language. ReturnStatusName then
        /// uses the same key for every status; for example, a French culture with names only in en
        /// and es gives en.
        /// </summary>
        void Get2LettersISO()
        {
            TwoLetterISO = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (WorkFlow5 != null)
            {
                if (!WorkFlow5.Transitions[0].StatusStart.NameI18N.ContainsKey(TwoLetterISO))
                {
                    TwoLetterISO = "en";
                }
            }
        }
        /// <summary>
        /// Walks the WorkFlow5 transitions in order and returns the colour of the first start or
        /// end status whose Id matches. An unknown Id or a missing workflow gives an empty string.
        /// </summary>
        public string ReturnHTMLStatusColor(int id)
        {
            string result = "";
            if (WorkFlow5 != null)
            {
                foreach (Transition t in WorkFlow5.Transitions)
                {
                    if (t.StatusStart.Id == id)
                    {
                        result = t.StatusStart.HtmlColor;
                        break;
                    }
                    else if (t.StatusEnd.Id == id)
                    {
                        result = t.StatusEnd.HtmlColor;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same search as ReturnHTMLStatusColor, but returns the status name in TwoLetterISO, so
        /// Get2LettersISO must run first.
        /// </summary>
        public string ReturnStatusName(int id)
        {
            string result = "";
            if (WorkFlow5 != null)
            {
                foreach (Transition t in WorkFlow5.Transitions)
                {
                    if (t.StatusStart.Id == id)
                    {
                        result = t.StatusStart.NameI18N[TwoLetterISO];
                        break;
                    }
                    if (t.StatusEnd.Id == id)
                    {
                        result = t.StatusEnd.NameI18N[TwoLetterISO];
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Joins the year, month, day, hour and minute without zero padding. For example, month 3,
        /// day 9 at 14:05 gives the year followed by -3-9 14:5.
        /// </summary>
        public string DateAndTimeNowToSring(DateTime date)
        {
            return date.Year.ToString() + "-" + date.Month.ToString() + "-" + date.Day.ToString() + " " + date.Hour.ToString() + ":" + date.Minute.ToString();
        }
    }
}

/*
 * Shows the signed-in user's expenses between a start and an end date, one currency at a time,
 * with a total and count for the picked currency. OnAppearing runs LoadExpenses, which fetches the
 * range, loads the four lookup sets once through LoadEnumerateds, and rebuilds the currency
 * picker. It then assigns CurrSelected, whose setter runs DisplayExpensesList to build the visible
 * rows. A long press switches the page into multi-select mode, where the head button deletes the
 * selected rows and OpenReport sends them to a report. Later date edits either refetch or only
 * refilter the cached AllExpenses, and Preferences, SecureStorage and MessagingCenter carry state
 * to and from other pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GEOS.Services;
using GEOS.Models;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using System.Globalization;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Resources;
using GEOS.Views.HRM.Expenses;
using Xamarin.CommunityToolkit.Helpers;

namespace GEOS.ViewModels.HRM.Expenses
{
    /// <summary>
    /// Members used here but not declared in this class, such as SetProperty, IsBusy,
    /// GetBusyStatus, IDEmployee, IsImpersonate, TwoLetterISO, NameInLanguage and
    /// SendDataToAppCenter, are inherited through BaseViewModel.
    /// </summary>
    public class ExpenseManagerViewModel : BaseViewModel
    {
        #region DATA 
        private APIServices api;
        /// <summary>
        /// Holds the result of the last successful GetExpensesOfUser call. DeleteExpenses removes
        /// deleted items from it directly, so it matches the server without a refetch.
        /// CarriesExpensesToNewReport reads every currency from it, not only the one shown.
        /// </summary>
        public UserExpenses AllExpenses;
        /// <summary>
        /// These lookups are loaded once by LoadEnumerateds and reused on later reloads. The
        /// Return* methods read Enumerated[0].Values from them, so they must be loaded before
        /// DisplayExpensesList builds rows.
        /// </summary>
        EnumeratedResponse ExpenseColors, ExpenseTypes, ExpenseStatus;
        CurrencysResponse Currencys;
        /// <summary>
        /// Set by LoadAvailableReports. A failed GetReports call leaves the previous value in
        /// place.
        /// </summary>
        ReportsResponse AllReports;

        /// <summary>
        /// Multi-select mode flag. Its property setter also swaps the head bar icon and the
        /// visibility of the new-expense button.
        /// </summary>
        private bool _longPressActive;
        private ObservableCollection<CurrencyItem> _currencyList; //all the currencies with expenses between selected days

        private CurrencyItem _currSelected;
        private ExpenseListITEM _selectedExpense;

        //for hide/show elements
        private bool _isReady;
        private bool _visibleNoExpenses, _visibleHaveExpenses;

        //for Total
        private string _totalString;
        /// <summary>
        /// Sum of Amount plus Tip over the rows shown for the selected currency.
        /// DisplayExpensesList resets it to 0 on each redraw.
        /// </summary>
        private double _total;
        private bool _selectAll;

        //for currencies picker (to display only if there are more than 1)
        private string _numberCurrencys;
        private bool _moreThanOneCurrency;

        //For expenses list in displayed table
        private ObservableCollection<ExpenseListITEM> _expensesToDisplay; //to fill expenses list
        /// <summary>
        /// The date range of the last request that left AllExpenses non-null. The StartDate and
        /// EndDate setters compare new values against it to choose between a refetch and a local
        /// refilter.
        /// </summary>
        private DateTime MinDateLoaded, MaxDateLoaded;
        private DateTime _startDate, _endDate;
        private bool _errorDates;
        #endregion

        #region Commands (Messages no Send)

        public Command LoadCommand { get; }
        public Command OpenReport { get; }
        public Command<ExpenseListITEM> ExpenseTapped { get; }
        /// <summary>
        /// These command fields are created lazily by their ICommand properties on first read.
        /// </summary>
        private Command newExpense;
        private Command headButtonAction;
        private Command longPressCommand;
        private string _iconHeadBar;
        private bool _buttonNewVisible;
        private Command cancelCommand;
        private string _expensesCount;
        #endregion


        #region CONTRUCTORS / INITIAL FUNCTIONS

        //On page loaded from Shell, (part 1) + (part 3)
        public ExpenseManagerViewModel()
        {
            // Taken from the current culture once, at construction.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            // Not awaited, so the constructor carries on while the saved date is read. While
            // AllExpenses is still null, the StartDate setter only stores the value and starts no
            // load.
            CheckSavedStartDate();

            api = new APIServices();
            IconHeadBar = "ic_search.png";
            ExpensesToDisplay = new ObservableCollection<ExpenseListITEM>();
            CurrenciesList = new ObservableCollection<CurrencyItem>();

            ExpenseTapped = new Command<ExpenseListITEM>(PerformGoEditExpense);
            OpenReport = new Command(PerformSendToReport);

            // The export popup publishes the chosen expense ids under this message when a new
            // report is wanted, and they are handed on to build the AddReport navigation.
            MessagingCenter.Subscribe<List<int>>(this, "NewReportToExport_FromPopUp", async (value) =>
            {
                await CarriesExpensesToNewReport(value);
            });

            MessagingCenter.Subscribe<PopToExportExpensesVM>(this, "SuccessExportExpenses", async (s) =>
            {
                // The reload is skipped while busy; it does not mark the page busy itself, or the
                // reload's own redraw (DisplayExpensesList) would be skipped.
                if (IsBusy) return;

                // OnAppearing still honours ReloadIsNotRequired, so if that preference is true
                // this call only clears it and reloads nothing.
                await OnAppearing();
            });
        }

        //Called on ContentPage OnAppearing event (part 2)
        public async Task OnAppearing()
        {
            // A true value suppresses exactly one reload: this appearance keeps the current data
            // and resets the flag, so the next appearance reloads.
            if (!Preferences.Get("ReloadIsNotRequired", false))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                // IsReady false keeps the EndDate setter from reacting to the assignment below.
                // IsLoading true makes DisplayExpensesList skip showing a second loading dialog
                // over the one just opened.
                IsReady = false;
                // Turning multi-select off through the setter also clears SelectAll, so stale
                // selections do not survive the reload.
                LongPressActive = false;
                IsLoading = true;


                IsImpersonate = Preferences.Get("IsImpersonate", false);

                if (IsImpersonate)
                {
                    ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }

                // The end date is reset to today on every full reload. Because IsReady is false at
                // this point, the setter only stores the value and does not fetch.
                EndDate = DateTime.Today.Date;

                // Awaited before LoadExpenses, which sends IDEmployee with its request.
                await GetIDEmployee();

                await LoadExpenses();
            }
            else
            {
                Preferences.Set("ReloadIsNotRequired", false);
            }
        }
        #endregion

        #region LOADING RESULTS (PART 3)
        //Call API and Load results (part 2)
        async Task LoadExpenses()
        {
            // Requests expenses from StartDate to EndDate, both formatted as yyyy-MM-dd. On an
            // exception a no-connection popup is shown and the error is logged to App Center.
            // AllExpenses then keeps whatever it held before, and the finally block works from
            // that value: null on a first load sends the user back one page.
            try
            {
                // Leaves multi-select mode before new data arrives, because the selections belong
                // to rows that are about to be replaced.
                if (LongPressActive) LongPressActive = false;
                AllExpenses = await api.GetExpensesOfUser(IDEmployee, null, StartDate.ToString("yyyy-MM-dd"), EndDate.ToString("yyyy-MM-dd"));
            }
            catch(Exception e)
            {
                var popupPage = new PopUpNoConnection(null,null,e);
                await PopupNavigation.Instance.PushAsync(popupPage, true);

                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);
            }
            finally
            {
                if (AllExpenses != null)
                {
                    //Dates to limit maximum date read
                    MinDateLoaded = StartDate;
                    MaxDateLoaded = EndDate;

                    //If no expenses
                    if (AllExpenses.Expenses == null || AllExpenses.Expenses.Count == 0)
                    {
                        // The VisibleHaveExpenses setter also shows the empty state and hides the
                        // new-expense button.
                        VisibleHaveExpenses = false;
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        // Lookups are fetched only when at least one of the four is missing, so a
                        // successful first load is reused on every later reload.
                        if (ExpenseColors == null || Currencys == null || ExpenseTypes == null || ExpenseStatus == null)
                        {
                            await LoadEnumerateds();
                        }


                        // LoadCurrenciesPicker clears CurrSelected to null. The assignment below
                        // is therefore always a fresh non-null set, which makes the setter redraw
                        // the rows.
                        LoadCurrenciesPicker();

                        //If there are currencies (perform to calculate total)
                        if (CurrenciesList.Count > 0)
                        {
                            // Restores the currency the CurrSelected setter last saved. If that
                            // currency has no expenses in the current range, the first currency in
                            // code order is used instead.
                            CurrencyItem temp = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_Expenses",0));
                            if(temp != null)
                            {
                                // Assigning CurrSelected runs DisplayExpensesList through the
                                // setter, and that call also hides the loading dialog when it
                                // finishes.
                                CurrSelected = temp;
                            }
                            else
                            {
                                CurrSelected = CurrenciesList[0];
                            }

                            VisibleHaveExpenses = true;
                        }
                        else
                        {
                            // Reached when expenses exist but none of them is both dated inside
                            // the range and found in the Currencys lookup, so no currency could be
                            // listed.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        }
                    }


                    // Set even when the error branch above ran. From here on, EndDate edits from
                    // the view trigger refilters or refetches.
                    IsReady = true;
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        //Call API to Load enumerateds (part 3)
        async Task LoadEnumerateds()
        {
            try
            {
                // The four lookups are awaited one after another, so an exception in one leaves
                // the later ones unloaded for this call.
                ExpenseColors = await api.GetEnumerated(88); //88: EXPENSE_CATEGORIES
                ExpenseStatus = await api.GetEnumerated(86); //86: EXPENSE_STATUSES
                ExpenseTypes = await api.GetEnumerated((int)EnumeratedID.ExpenseTypes);  //85: EXPENSE_TYPES
                Currencys = await api.GetAllCurrencys();
            }
            catch (Exception e)
            {
                var popupPage = new PopUpNoConnection(null,null,e);
                await PopupNavigation.Instance.PushAsync(popupPage, true);

                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);
            }
            finally
            {
                // Get2LettersISO reads ExpenseTypes, so it runs only when all four lookups are
                // present. Otherwise the page navigates back.
                if (ExpenseColors != null && Currencys != null && ExpenseTypes != null && ExpenseStatus != null)
                {
                    Get2LettersISO();
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        //Loads the currencies of the expenses (to picker) (part 3)
        private void LoadCurrenciesPicker()
        {
            // Setting CurrSelected to null empties the picker selection while the list is rebuilt.
            // The setter ignores null, so no redraw runs here.
            CurrenciesList.Clear();
            CurrSelected = null;
            if (Currencys != null && Currencys.Currencies != null)
            {
                if(AllExpenses.Expenses != null)
                {
                    List<CurrencyItem> list = new List<CurrencyItem>();

                    // Collects each distinct currency used by an expense dated inside
                    // StartDate..EndDate (both ends inclusive). Expense.Date must be yyyy-MM-dd,
                    // or ParseExact throws a FormatException.
                    foreach (Expense expense in AllExpenses.Expenses)
                    {
                        // A currency is skipped only once it has been added. An out-of-range
                        // expense does not block a later in-range expense in the same currency
                        // from adding it.
                        if (list.Any(c => c.Id == expense.Currency.Id))
                        {
                            continue;
                        }

                        // Check date:

                        // Start date smaller or equal to Expense Date &&
                        if (StartDate.Date <= DateTime.ParseExact(expense.Date, "yyyy-MM-dd", null).Date)
                        {
                            // End Date greater or equal to ExpenseDate
                            if (EndDate.Date >= DateTime.ParseExact(expense.Date, "yyyy-MM-dd", null).Date)
                            {
                                // Code and symbol come from the full Currencys lookup. An expense
                                // whose currency id is missing from that lookup contributes no
                                // entry.
                                Currency? curr = Currencys.Currencies.FirstOrDefault(c => c.Id == expense.Currency.Id);
                                if (curr != null)
                                {
                                    // The image name is built as "flag_" plus the currency code,
                                    // and the code also serves as the display name.
                                    list.Add(new CurrencyItem() { Id = curr.Id, Code = curr.Code, Image = "flag_" + curr.Code, Name = curr.Code, Symbol = curr.Symbol });
                                }
                            }
                        }
                    }

                    // Sorted by code. Assigning a new collection, rather than filling the old one,
                    // raises the property change the picker binds to.
                    CurrenciesList = new ObservableCollection<CurrencyItem>(list.OrderBy(c => c.Code));


                    // Manage "1 of x" currency:
                    if(CurrenciesList.Count > 1)
                    {
                        // Example: 3 currencies give the badge text "3", 12 give "9+". With one
                        // currency, only MoreThanOneCurrency is reset, and NumberCurrencys keeps
                        // its last text.
                        MoreThanOneCurrency = true;

                        if(CurrenciesList.Count > 9)
                        {
                            NumberCurrencys = "9+";
                        }
                        else
                        {
                           NumberCurrencys = string.Format("{0}",CurrenciesList.Count);
                        }
                    }
                    else
                    {
                        MoreThanOneCurrency = false;
                    }
                }
            }
        }

        //Display in table the expenses the currency's picked (part 4)
        async public void DisplayExpensesList()
        {
            // This is async void and is started from the CurrSelected setter without being
            // awaited. When a load path has already set IsLoading, it reuses that loading dialog
            // instead of opening its own. The finally block always clears IsLoading and hides the
            // dialog.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (!IsLoading)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(250);
            }

            try
            {
                ExpensesToDisplay.Clear();
                // The rows and the total are rebuilt from scratch from the cached AllExpenses, so
                // each redraw reflects the current currency and date range.
                Total = 0;

                foreach (Expense expe in AllExpenses.Expenses)
                {
                    // Keeps expenses in the selected currency whose date lies in
                    // StartDate..EndDate, both ends inclusive, the same test LoadCurrenciesPicker
                    // uses.
                    if (expe.Currency.Id == CurrSelected.Id)
                    {
                        //Start date smaller or equal to Expense Date &&
                        if (StartDate.Date <= DateTime.ParseExact(expe.Date, "yyyy-MM-dd", null).Date)
                        {
                            //End Date greater or equal to ExpenseDate
                            if (EndDate.Date >= DateTime.ParseExact(expe.Date, "yyyy-MM-dd", null).Date)
                            {
                                // The tip is part of each row's amount and of the total. Example:
                                // Amount 12.5 and Tip 2 add 14.5.
                                double amount = expe.Amount + expe.Tip;
                                Total += amount;

                                bool attendeesShow = false;
                                string attendeesNum = "";
                                if (expe.Attendees != null && expe.Attendees.Count > 0)
                                {
                                    attendeesShow = true;
                                    // Example: 4 attendees show "4", 15 show "9+", and none hides
                                    // the badge.
                                    if (expe.Attendees.Count > 9)
                                    {
                                        attendeesNum = "9+";
                                    }
                                    else
                                    {
                                        attendeesNum = string.Format("{0}", expe.Attendees.Count);
                                    }
                                }

                                // OriginalDate keeps the raw yyyy-MM-dd text for GetMaxOrMinDate,
                                // while Date holds the culture's short form for display. Type,
                                // category and status ids are turned into names, colours and
                                // images through the lookup methods below, which return "" when an
                                // id is not found.
                                ExpensesToDisplay.Add(new ExpenseListITEM()
                                {
                                    ID = expe.Id,
                                    OriginalDate = expe.Date,
                                    Date = DateTime.ParseExact(expe.Date, "yyyy-MM-dd", null).ToShortDateString(),
                                    Summary = expe.Summary,
                                    Tot_Amount = ConvertIsDecimalOrNot(amount),
                                    TypeName = ReturnExpenseType(expe.Type.Id),
                                    Symbol = expe.Currency.Symbol,
                                    PaymentImage = ReturnPaymentMethod(expe.PaymentMethod.Id),
                                    HtmlColor = ReturnHTMLColor(expe.Category.Id),
                                    ImageName = ReturnExpenseTypeImage(expe.Category.Id),
                                    HaveAttach = expe.Attachments != null ? true : false,
                                    HtmlStatusColor = ReturnHTMLStatusColor(expe.Status.Id),
                                    StatusName = ReturnStatusName(expe.Status.Id),
                                    IsSelected = false,
                                    HasLinkedReport = expe.LinkedReport != null ? true : false,
                                    HaveAttendees = attendeesShow,
                                    NumberAttendees = attendeesNum
                                });
                            }
                        }
                    }
                }

                // Built as the localized total label, a space, the formatted total and then the
                // currency symbol, with no space before the symbol.
                TotalString = AppResources.Total + " " + ConvertIsDecimalOrNot(Total) + CurrSelected.Symbol;

                // Produces "<Count label>: n", where n is the number of rows just added.
                ExpensesCount = string.Format("{0}: {1}", AppResources.Count, ExpensesToDisplay.Count());
            }
            catch (Exception e)
            {
                // Any exception while building, for example from date parsing or a missing lookup,
                // leaves the rows added so far in place and shows a generic error.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);
            }
            finally
            {
                // Waits before IsLoading is cleared and the dialog hidden, which holds the loading
                // state for another 250 ms.
                await Task.Delay(250);
                IsLoading = false;
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The start date is restored from SecureStorage (yyyy-MM-dd) only when it is later than
        /// six months before today; otherwise six months back is used. Example: a saved date three
        /// months ago is kept, while one eight months ago becomes six months ago. This is async
        /// void and is not awaited by the constructor.
        /// </summary>
        private async void CheckSavedStartDate()
        {
            var savedStartDate = await SecureStorage.GetAsync("SelectedStartDate_ExpensesManager");
            DateTime value;
            if (savedStartDate == null)
            {
                value = DateTime.Today.AddMonths(-6);
                StartDate = value.Date;
            }
            else
            {
                value = DateTime.ParseExact(savedStartDate, "yyyy-MM-dd", null);
                var tempDt = value.Date;

                if (tempDt > DateTime.Today.AddMonths(-6).Date)
                {
                    StartDate = tempDt;
                }
                else
                {
                    value = DateTime.Today.AddMonths(-6);
                    StartDate = value.Date;
                }
            }
        }
        #endregion

        #region FUNCTIONS TO FILL CONTROLS
        //on change currency: action
        public CurrencyItem CurrSelected
        {
            get
            {
                return _currSelected;
            }
            // Every non-null assignment redraws the rows, even when it is the same currency.
            // DeleteExpenses relies on this to refresh the total. The chosen id is saved so that
            // the next load can restore it.
            set
            {
                SetProperty(ref _currSelected, value); //To change selected currency in picker

                if (value != null)
                {
                    DisplayExpensesList();
                    Preferences.Set("CurrSelected_Expenses", value.Id);

                    if (LongPressActive)
                    {
                        // The new rows start unselected, so multi-select mode is left rather than
                        // kept with nothing selected.
                        LongPressActive = false; //if long press active: false to allow read and use selected expense at new currency
                    }
                }
            }
        }
        public bool LongPressActive
        {
            get
            {
                return _longPressActive;
            }
            // While multi-select is on, the head button acts as delete and the new-expense button
            // is hidden. Turning it off clears SelectAll, whose setter unselects every row, and
            // restores the search icon.
            set
            {
                SetProperty(ref _longPressActive, value);

                if (value)
                {
                    ButtonNewVisible = false;
                    IconHeadBar = "ic_deleteBasket.png";
                }
                else
                {
                    if (SelectAll)
                    {
                        SelectAll = false;
                    }

                    ButtonNewVisible = true;
                    IconHeadBar = "ic_search.png";
                }
            }
        }

        /// <summary>
        /// Acts only when not already in multi-select. The hint dialog is not awaited, so the mode
        /// turns on at once. Picking the cancel button, labelled "don't show again", stores
        /// LongPressAlert so the hint is skipped from then on.
        /// </summary>
        void LongPress()
        {
            if (!LongPressActive)
            {
                Vibration.Vibrate(250);
                if (!Preferences.Get("LongPressAlert",false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.MultiSelectionActive,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) =>
                        {
                            if (!confirmed)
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
        /// Rows already linked to a report are never selected by select-all, because they can be
        /// neither deleted nor sent to another report.
        /// </summary>
        void SelectAllExpensesWithNullReport()
        {
            foreach (ExpenseListITEM exp in ExpensesToDisplay)
            {
                if (!exp.HasLinkedReport)
                {
                    exp.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Only clears rows that are selected; an empty list is a no-op.
        /// </summary>
        void UnselectExpenses()
        {
            if(ExpensesToDisplay.Count> 0)
            {
                foreach (ExpenseListITEM exp in ExpensesToDisplay)
                {
                    if (exp.IsSelected)
                    {
                        exp.IsSelected = false;
                    }
                }
            }
        }
        #endregion

        #region DELETE, SEARCH OR NEW EXPENSE
        /// <summary>
        /// Outside multi-select, the displayed rows are serialized to SecureStorage for the search
        /// page before navigating to it. Inside multi-select, the delete flow starts. With no
        /// expenses at all, only an alert is shown.
        /// </summary>
        async void PerformHeadButtonAction()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (VisibleHaveExpenses)
            {
                if (!LongPressActive) //se abre a pagina de pesquisa, enviando a lista de despesas a pesquisar
                {
                    if (ExpensesToDisplay.Count > 0)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(100);

                        string jsonExpenses = JsonConvert.SerializeObject(ExpensesToDisplay);
                        await SecureStorage.SetAsync("jsonExpenses_ToSearchExpenses", jsonExpenses);

                        await Shell.Current.GoToAsync("SearchExpensesPage");
                    }
                }
                else   //se eliminam os selecionados
                {
                    await CheckLinkedReports();
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.NoExpenses, AppResources.Ok);
            }
        }

        /// <summary>
        /// The first selected row with a linked report is unselected, and the user is asked whether
        /// to carry on; Yes rescans the selection. Example: rows A, B and C are selected and B is
        /// linked. The prompt names B, and after Yes the rescan counts 2 and asks to remove 2. The
        /// Confirm dialogs are not awaited, so the follow-up always runs from their callbacks.
        /// </summary>
        public async Task CheckLinkedReports() 
        {
            int countSelected = 0;
            bool haveLinkedReport = false;
            foreach (ExpenseListITEM exp in ExpensesToDisplay)
            {
                if (exp.IsSelected)
                {
                    if (exp.HasLinkedReport)
                    {
                        UserDialogs.Instance.Confirm(new ConfirmConfig
                        {
                            Message = "(" + exp.Summary + ") " + AppResources.CantRemoveExpense_AssociatedReport + " "+ AppResources.ContinueRemoving,
                            OkText = AppResources.Yes,
                            CancelText = AppResources.No,
                            Title = AppResources.Alert,
                            OnAction = async (confirmed) =>
                            {
                                if (confirmed)
                                {
                                    await CheckLinkedReports();
                                }
                            }
                        });
                        exp.IsSelected = false;
                        haveLinkedReport = true;
                        // Stops at the first linked row. The count gathered so far is not used on
                        // this path; the rescan after Yes recounts it.
                        break;
                    }
                    else
                    {
                        countSelected++;
                    }
                }
            }

            if (!haveLinkedReport)
            {
                if (countSelected > 0)
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.PretendRemoveExpenses + " " + countSelected.ToString(),
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        Title = AppResources.Delete,
                        OnAction = (confirmed) =>
                        {
                            if (confirmed)
                            {
                                DeleteExpenses();
                            }
                        }
                    });
                }
                else
                {
                    // Shown when multi-select is on but no row is selected.
                    await Application.Current.MainPage.DisplayAlert("", AppResources.SelectExpensesToRemove, AppResources.Ok);
                }
            }            
        }

        public async void DeleteExpenses() 
        {
            UserDialogs.Instance.ShowLoading(Title = AppResources.Deleting);
            
            
            List<int> expensesToRemove = new List<int>();
            // Deletes selected rows one request at a time. Only ids the API answers true for are
            // collected, so a row whose delete returns false stays visible. An exception returns
            // before the removal loop below, so earlier successful deletes stay in both lists
            // until the next load.
            foreach (ExpenseListITEM expense in ExpensesToDisplay)
            {
                if (expense.IsSelected)
                {
                    try
                    {
                        bool deletedExpense = await api.DeleteExpense(expense.ID);
                        if (deletedExpense)
                        {
                            expensesToRemove.Add(expense.ID);
                        }
                    }
                    catch(Exception e)
                    {
                        Dictionary<string, string>? attachment = await SendDataToAppCenter();
                        Crashes.TrackError(e, attachment);

                        var popupPage = new PopUpNoConnection(null,null,e);
                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
            }

            //Remove deleted expenses from the list to update displayed and allexpenses list
            foreach (int exp in expensesToRemove)
            {
                // Removing each id from both the rows and AllExpenses keeps the cache in step with
                // the server without refetching.
                ExpenseListITEM expReportToDisplay = ExpensesToDisplay.Where(x => x.ID == exp)?.FirstOrDefault();
                ExpensesToDisplay.Remove(expReportToDisplay);

                Expense expToDel = AllExpenses.Expenses.Where(x => x.Id == exp)?.FirstOrDefault();
                AllExpenses.Expenses.Remove(expToDel);
            }

            LongPressActive = false; //cancel longPress

            //if no expenses: hide currency & total & show: no registed expenses
            if (AllExpenses.Expenses.Count == 0)
            {
                VisibleHaveExpenses = false;
                UserDialogs.Instance.HideLoading();
            }
            //else if a currency is now empty remove it from list
            else if (ExpensesToDisplay.Count == 0) //if the displayed list is now empty (last currency has been deleted)
            {
                // The current currency has no rows left, so the picker is rebuilt. The first
                // remaining currency is picked rather than the saved preference.
                LoadCurrenciesPicker();
                if (CurrenciesList.Count > 0)
                {
                    CurrSelected = CurrenciesList[0];
                }
                else
                {
                    VisibleHaveExpenses = false;
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {

                // A self-assignment is enough because the setter redraws on any non-null value,
                // which recomputes the total and count after the removal.
                CurrSelected = CurrSelected; //just to calculate and fill total
            }
        }

        /// <summary>
        /// With no expenses it only alerts. When not in multi-select it alerts and then enters that
        /// mode. Otherwise the selected rows go either straight to a new report, when no matching
        /// report exists, or to a popup for choosing a report.
        /// </summary>
        public async void PerformSendToReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            try
            {
                if (!VisibleHaveExpenses)
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoExpensesToOpenNewReport, AppResources.Ok);
                }
                else if (!LongPressActive)
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.SelectExpensesFirstToSendToReport, AppResources.Ok);
                    LongPress();
                }
                else
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(250);

                    #region New logic using expenses current from all currencies to select at report creation
                    List<int> expensesSelected = new List<int>();

                    // A selection that includes any row already linked to a report is rejected as
                    // a whole: every row is unselected and the user is told to pick draft
                    // expenses.
                    ExpenseListITEM temp = ExpensesToDisplay.Where(expense => expense.IsSelected && expense.HasLinkedReport).FirstOrDefault();
                    if (temp == null)
                    {
                        expensesSelected = ExpensesToDisplay.Where(expense => expense.IsSelected && !expense.HasLinkedReport).Select(n => n.ID).ToList();

                        if (expensesSelected.Count > 0)
                        {
                            // A null result means the report request failed and the error has
                            // already been shown, so the flow stops here.
                            List<ReportModel> reports = await LoadAvailableReports();
                            if(reports == null)
                            {
                                UserDialogs.Instance.HideLoading();
                                return;
                            }

                            if(reports.Count == 0)
                            {
                                // With no matching report, the selection goes straight to the
                                // new-report page.
                                await CarriesExpensesToNewReport(expensesSelected);
                            }
                            else
                            {
                                List<ExpenseListITEM> selectedExpenses = ExpensesToDisplay.Where(expense => expense.IsSelected && !expense.HasLinkedReport).ToList();
                                #region Get first and last dates of the expenses selected
                                // GetMaxOrMinDate returns the latest date for 1 and the earliest
                                // for any other value, so 0 here gives the earliest and 1 gives
                                // the latest. The popup takes the latest date first.
                                DateTime MinDate = GetMaxOrMinDate(0, selectedExpenses);
                                DateTime MaxDate = GetMaxOrMinDate(1, selectedExpenses);
                                #endregion

                                var popupPage = new PopUpExportExpensesToReport(reports, expensesSelected, MaxDate, MinDate);
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert("", AppResources.SelectExpensesInDraftState, AppResources.Ok);
                        }
                    }
                    else
                    {
                        foreach (ExpenseListITEM item in ExpensesToDisplay) //reset selected expenses
                        {
                            if (item.IsSelected)
                            {
                                item.IsSelected = false;
                            }
                        }

                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert("", AppResources.SelectExpensesInDraftState, AppResources.Ok);
                    }

                    #endregion
                }
            }
            catch (Exception e)
            {
                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Also reached from the export popup's message. Every unlinked expense, across all
        /// currencies, is stored in SecureStorage for the AddReport page. The selected ids (or ""
        /// when none) and the full currency list travel as JSON in the query string.
        /// </summary>
        private async Task CarriesExpensesToNewReport(List<int> expensesSelected)
        {
            try
            {
                // Create a list with expenses without reports
                List<Expense> currencyExpenses = AllExpenses.Expenses.Where(expense => expense.LinkedReport == null).ToList();

                // create Json:
                string jsonExpensesSelected = "";
                if (expensesSelected.Count > 0)
                {
                    jsonExpensesSelected = JsonConvert.SerializeObject(expensesSelected);
                }

                // Taken from AllExpenses rather than from the displayed rows, so expenses outside
                // the current currency are included.
                string jsonExpenses = JsonConvert.SerializeObject(currencyExpenses); //only non associated expenses

                jsonExpenses = ReplaceSpecialCharactersToSerialize(jsonExpenses);

                await SecureStorage.SetAsync("jsonExpenses_ToNewReport", jsonExpenses);

                // Uses the whole Currencys lookup, not only the currencies listed in the picker.
                List<CurrencyItem> tempL = Currencys.Currencies.Select(curr => new CurrencyItem()
                {
                    Id = curr.Id,
                    Code = curr.Code,
                    Image = "flag_" + curr.Code,
                    Name = curr.Code,
                    Symbol = curr.Symbol
                }).ToList();

                string jsonCurrencys = JsonConvert.SerializeObject(tempL);
                await Shell.Current.GoToAsync($"AddReport?JsonCurrencys={jsonCurrencys}&JsonExpensesSelected={jsonExpensesSelected}");
            }
            catch (Exception e)
            {
                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error transporting expenses to new report, please contact support", AppResources.Ok);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns null when the request fails and no earlier result exists. Otherwise it returns
        /// the reports whose status id is 21 or 39 and whose currency matches the selected
        /// currency.
        /// </summary>
        private async Task<List<ReportModel>> LoadAvailableReports()
        {
            try
            {
                AllReports = await api.GetReports(IDEmployee, "2022-01-01", DateTime.Now.ToString("yyyy-MM-dd"));
                //new reports can have currency != to current date so, show reports from 2022 to date of today
            }
            catch (Exception e)
            {
                var popupPage = new PopUpNoConnection(null,null,e);
                await PopupNavigation.Instance.PushAsync(popupPage, true);

                Dictionary<string, string>? attachment = await SendDataToAppCenter();
                Crashes.TrackError(e, attachment);
            }

            if(AllReports != null)
            {
                return AllReports.ExpenseReports.Where(r => (r.Status.Id == 21 || r.Status.Id == 39) && r.Currency.Id == CurrSelected.Id).ToList();
            }

            return null;
        }

        /// <summary>
        /// Parses each OriginalDate as yyyy-MM-dd and keeps the latest (MaxOrMin == 1) or the
        /// earliest date. The list must hold at least one item because index 0 seeds the scan.
        /// Example: items dated the 3rd, 1st and 5th of a month give the 5th for 1 and the 1st for
        /// 0.
        /// </summary>
        DateTime GetMaxOrMinDate(int MaxOrMin, List<ExpenseListITEM> selectedExpenses)
        {
            if (MaxOrMin == 1)
            {
                DateTime maxDate = DateTime.ParseExact(selectedExpenses[0].OriginalDate, "yyyy-MM-dd", null);
                foreach (ExpenseListITEM exp in selectedExpenses)
                {
                    DateTime currDate = DateTime.ParseExact(exp.OriginalDate, "yyyy-MM-dd", null);

                    if (DateTime.Compare(currDate, maxDate) > 0)
                    {
                        maxDate = currDate;
                    }
                }

                return maxDate;
            }
            else
            {
                DateTime minDate = DateTime.ParseExact(selectedExpenses[0].OriginalDate, "yyyy-MM-dd", null);
                foreach (ExpenseListITEM exp in selectedExpenses)
                {
                    DateTime currDate = DateTime.ParseExact(exp.OriginalDate, "yyyy-MM-dd", null);

                    if (DateTime.Compare(currDate, minDate) < 0)
                    {
                        minDate = currDate;
                    }
                }

                return minDate;
            }

        }
        #endregion

        #region ACTIONS
        /// <summary>
        /// Taps open the editor only outside multi-select. The expense id is passed as the
        /// ExpenseID query parameter of the EditExpense route. The SelectedExpense setter also
        /// calls this method.
        /// </summary>
        private async void PerformGoEditExpense(ExpenseListITEM expenseSelected)
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (expenseSelected == null)
                return;

            if (!LongPressActive)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                await Shell.Current.GoToAsync($"{nameof(EditExpense)}?{nameof(EditExpenseViewModel.ExpenseID)}={expenseSelected.ID}");
            }
        }
        #endregion

        #region PRESENTATION PROPERTIES
        /// <summary>
        /// Looks the category id up in the category lookup and returns its image name, or "" when
        /// no value matches.
        /// </summary>
        public string ReturnExpenseTypeImage(int id)
        {
            string temp = "";

            foreach (Value val in ExpenseColors.Enumerated[0].Values)
            {
                if (val.Id == id)
                {
                    temp = val.ImageName;
                    break;
                }
            }

            return temp;
        }

        public string ReturnStatusName(int id)
        {
            string temp = "";

            foreach (Value val in ExpenseStatus.Enumerated[0].Values)
            {
                if (val.Id == id)
                {
                    // TwoLetterISO was checked against the first expense type only. A status value
                    // without that language key shows its first name.
                    temp = NameInLanguage(val.NameI18N);
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Each lookup method scans Enumerated[0].Values linearly, stops at the first matching id,
        /// and returns "" when none matches.
        /// </summary>
        public string ReturnExpenseType(int Id)
        {
            string temp = "";

            foreach (Value val in ExpenseTypes.Enumerated[0].Values)
            {
                if (val.Id == Id)
                {
                    temp = NameInLanguage(val.NameI18N);
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// Returns the status colour text as stored in the lookup, unchanged.
        /// </summary>
        public string ReturnHTMLStatusColor(int id)
        {
            string temp = "";

            foreach (Value val in ExpenseStatus.Enumerated[0].Values)
            {
                if (val.Id == id)
                {
                    temp = val.HtmlColor;
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// The row colour comes from the category lookup, keyed by the expense's category id.
        /// </summary>
        public string ReturnHTMLColor(int id)
        {
            string temp = "";

            foreach (Value val in ExpenseColors.Enumerated[0].Values)
            {
                if (val.Id == id)
                {
                    temp = val.HtmlColor;
                    break;
                }
            }

            return temp;
        }

        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }
            // True selects every row without a linked report; false clears every selection.
            // Leaving multi-select also sets it to false.
            set
            {
                SetProperty(ref _selectAll, value);

                if (value)
                {
                    SelectAllExpensesWithNullReport();
                }
                else
                {
                    UnselectExpenses();
                }
            }
        }

        public string NumberCurrencys
        {
            get
            {
                return _numberCurrencys;
            }
            set
            {
                SetProperty(ref _numberCurrencys, value);
            }
        }
        public bool MoreThanOneCurrency
        {
            get
            {
                return _moreThanOneCurrency;
            }
            set
            {
                SetProperty(ref _moreThanOneCurrency, value);
            }
        }

        public string TotalString
        {
            get
            {
                return _totalString;
            }
            set
            {
                SetProperty(ref _totalString, value);
            }
        }

        public double Total
        {
            get
            {
                return _total;
            }
            set
            {
                SetProperty(ref _total, value);
            }
        }

        public ObservableCollection<ExpenseListITEM> ExpensesToDisplay
        {
            get { return _expensesToDisplay; }
            set
            {
                SetProperty(ref _expensesToDisplay, value);
            }
        }

        public ExpenseListITEM SelectedExpense
        {
            get
            {
                return _selectedExpense;
            }
            // Selecting a row in the bound list opens the edit page straight away, through the
            // same busy and multi-select checks as a tap.
            set
            {
                SetProperty(ref _selectedExpense, value);
                PerformGoEditExpense(value);
            }
        }

        public DateTime StartDate
        {
            get 
            {
                return _startDate;
            }
            // Does nothing beyond storing the value until AllExpenses has been loaded. A start
            // date later than EndDate only raises ErrorDates. A valid date is saved and then
            // either refetches, when it falls before MinDateLoaded, or rebuilds the picker from
            // the cache. The work runs on the main thread through BeginInvokeOnMainThread.
            set
            {
                SetProperty(ref _startDate, value);

                if (AllExpenses != null)
                {
                    if (value > EndDate)
                    {
                        ErrorDates = true;
                    }
                    else
                    {
                        if (ErrorDates)
                        {
                            ErrorDates = false;
                        }

                        // The SecureStorage write is not awaited; it only feeds
                        // CheckSavedStartDate on a later construction.
                        _ = SecureStorage.SetAsync("SelectedStartDate_ExpensesManager", value.ToString("yyyy-MM-dd"));

                        //if date less than minimum loaded, load again
                        if (value < MinDateLoaded)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {

                                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                                IsLoading = true;

                                await LoadExpenses();
                            });
                        }
                        //if date >= mindateloaded reload only currency and display
                        else if (value >= MinDateLoaded)
                        {
                            // The new start date lies inside the loaded range, so the cache is
                            // refiltered. Example: range loaded from six months ago, start moved
                            // to two months ago, and the picker lists only currencies used since
                            // then.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                                await Task.Delay(100);
                                // Marks the load as in progress so that the redraw started by the
                                // CurrSelected assignment reuses this loading dialog; that redraw
                                // clears the flag when it finishes.
                                IsLoading = true;

                                LoadCurrenciesPicker();
                                if (CurrenciesList.Count > 0)
                                {
                                    CurrencyItem temp = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_Expenses", 0));
                                    if (temp != null)
                                    {
                                        CurrSelected = temp;
                                    }
                                    else
                                    {
                                        CurrSelected = CurrenciesList[0];
                                    }

                                    if (VisibleHaveExpenses == false)
                                    {
                                        VisibleHaveExpenses = true; //change visibility of "no expenses" to "show expenses"
                                    }
                                }
                                else
                                {
                                    // No currency has expenses in the new range, so the empty
                                    // state is shown.
                                    VisibleHaveExpenses = false;
                                    UserDialogs.Instance.HideLoading();
                                }
                            });
                        }
                    }
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            // This mirrors the StartDate setter against MaxDateLoaded, but is gated by IsReady
            // instead of AllExpenses. That gate lets OnAppearing reset EndDate to today without
            // starting a load. An end date later than the last loaded end refetches; an earlier or
            // equal one refilters the cache.
            set
            {
                SetProperty(ref _endDate, value);

                if (IsReady)
                {
                    if (value < StartDate)
                    {
                        ErrorDates = true;
                    }
                    else
                    {
                        if (ErrorDates)
                        {
                            ErrorDates = false;
                        }

                        if (value > MaxDateLoaded)
                        {
                            // The new end date lies past the loaded range, so a new request is
                            // made for the whole current range.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                                IsLoading = true;

                                await LoadExpenses();
                            });
                        }
                        else if (value <= MaxDateLoaded) //se a anterior for menor ou igual: basta apresentar só o que já ta na lista
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                                await Task.Delay(100);
                                IsLoading = true;

                                LoadCurrenciesPicker();
                                if (CurrenciesList.Count > 0)
                                {
                                    CurrencyItem temp = CurrenciesList.FirstOrDefault(c => c.Id == Preferences.Get("CurrSelected_Expenses", 0));
                                    if (temp != null)
                                    {
                                        CurrSelected = temp;
                                    }
                                    else
                                    {
                                        CurrSelected = CurrenciesList[0];
                                    }

                                    if (VisibleHaveExpenses == false)
                                    {
                                        VisibleHaveExpenses = true; //change visibility of "no expenses" to "show expenses"
                                    }
                                }
                                else
                                {
                                    VisibleHaveExpenses = false;
                                    UserDialogs.Instance.HideLoading();
                                }
                            });
                        }
                    }
                }
            }
        }

        //SET ERROR DATES TO FALSE TO PRESENT SEARCH RESULTS (IN VIEW ALSO THEIR VISIBLE REFLETS THIS VALUE)
        public bool ErrorDates
        {
            get
            {
                return _errorDates;
            }
            set
            {
                SetProperty(ref _errorDates, value);
            }
        }

        public ObservableCollection<CurrencyItem> CurrenciesList
        {
            get
            {
                return _currencyList;
            }
            set
            {
                SetProperty(ref _currencyList, value);
            }
        }

        /// <summary>
        /// False from the start of a full reload until LoadExpenses has finished, which keeps the
        /// EndDate setter idle meanwhile.
        /// </summary>
        public bool IsReady //for Project and Expenses picker: equal to false when search results not updated yet
        {
            get
            {
                return _isReady;
            }
            set
            {
                SetProperty(ref _isReady, value);
            }
        }

        public bool VisibleHaveExpenses
        {
            get
            {
                return _visibleHaveExpenses;
            }
            // Keeps the empty-state flag the opposite of this value and shows the new-expense
            // button only when expenses exist.
            set
            {
                SetProperty(ref _visibleHaveExpenses, value);
                VisibleNoExpenses = !VisibleHaveExpenses;
                ButtonNewVisible = VisibleHaveExpenses;
            }
        }

        public bool VisibleNoExpenses
        {
            get
            {
                return _visibleNoExpenses;
            }
            set
            {
                SetProperty(ref _visibleNoExpenses, value);
            }
        }

        /// <summary>
        /// Translation code
        /// </summary>
        void Get2LettersISO()
        {
            // Example: with a Portuguese culture, "pt" is kept if the first expense type's names
            // include that key, and replaced by "en" otherwise.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            //Check if translation exists, otherwise fall back to English
            if (!ExpenseTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
    

        #endregion

        #region COMMANDS
        public ICommand NewExpense 
        {
            get 
            {
               // Created on first read and reused afterwards, as are the other command properties
               // below.
               if (newExpense == null)
                {
                    newExpense = new Command(PerformNewExpense);
                }
                return newExpense;
            }
        }
        /// <summary>
        /// Ignored while busy; otherwise it navigates to the AddExpense route.
        /// </summary>
        private async void PerformNewExpense()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            await Shell.Current.GoToAsync("AddExpense");
        }
        public ICommand HeadButtonAction
        {
            get
            {
                if (headButtonAction == null)
                {
                    headButtonAction = new Command(PerformHeadButtonAction);
                }
                return headButtonAction;
            }
        }
        #region EXTRAS
        public ICommand LongPressCommand
        {
            get
            {
                if (longPressCommand == null)
                {
                    // Bound to the list's long-press gesture, this enters multi-select mode.
                    longPressCommand = new Command(LongPress);
                }
                return longPressCommand;
            }
        }

        public string IconHeadBar
        {
            get
            {
                return _iconHeadBar;
            }
            set
            {
                SetProperty(ref _iconHeadBar, value);
            }
        }

        public bool ButtonNewVisible
        {
            get
            {
                return _buttonNewVisible;
            }
            set
            {
                SetProperty(ref _buttonNewVisible, value);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Command(Cancel);
                }
                return cancelCommand;
            }
        }

        /// <summary>
        /// Leaves multi-select mode with a short vibration. The rows are unselected first, so
        /// nothing stays selected afterwards.
        /// </summary>
        void Cancel()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            foreach (ExpenseListITEM item in ExpensesToDisplay)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }

            Vibration.Vibrate(250);

            LongPressActive = false;
        }
        #endregion

        public string ExpensesCount
        {
            get
            {
                return _expensesCount;
            }
            set
            {
                SetProperty(ref _expensesCount, value);
            }
        }

        /// <summary>
        /// True while a load path already shows the loading dialog. DisplayExpensesList reads it to
        /// skip its own dialog and sets it back to false when done.
        /// </summary>
        private bool IsLoading = false;
        /// <summary>
        /// Holds the culture's short date pattern, set in the constructor.
        /// </summary>
        public string FormatDate { get; set; }
        #endregion
    }
}

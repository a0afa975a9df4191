/*
 * Drives a form that creates an expense report. Shell navigation passes a currency list and
 * optional preselected expense IDs as URL-escaped JSON query properties, and the expenses
 * themselves come from SecureStorage. OnAppearing loads the expenses and the employee and user
 * IDs, then LoadInfo fetches enumerations and companies, builds display rows and picks a currency.
 * The currency setter splits the rows of that currency inside the date range into an included list
 * (ExpensesToAdd) and an excluded list (ExpensesRemoved). A popup lets the user swipe rows between
 * the two lists, which recomputes the total and the balance. SendReport validates the form, posts
 * the report and navigates back on success.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using GEOS.Views.HRM.Expenses.Reports;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    /// <summary>
    /// Shell assigns these two properties from navigation query parameters of the same name, and
    /// each setter URL-unescapes the raw value before using it.
    /// </summary>
    [QueryProperty(nameof(JsonCurrencys), nameof(JsonCurrencys))]
    [QueryProperty(nameof(JsonExpensesSelected), nameof(JsonExpensesSelected))]
    public class AddReportViewModel : Common.BaseViewModel
    {
        #region Variables
        /// <summary>
        /// Backing fields that hold the unescaped JSON text of the two query properties.
        /// </summary>
        string jsonCurrencys;
        string jsonExpensesSelected;
        /// <summary>
        /// Expense IDs parsed from JsonExpensesSelected and left null when none were passed.
        /// GetAllExpensesList reads index 0 as the expense that sets ToDate and the last index as
        /// the one that sets FromDate, and LoadExpensesToDisplay uses the list to preselect rows on
        /// the first load only.
        /// </summary>
        public List<int> ExpensesIDsToAutomaticFill;
        /// <summary>
        /// A single instance reused across saves; PerformSaveReport overwrites every field it
        /// sends, including a fresh expense ID list, before each post.
        /// </summary>
        public AddReportModel ReportModel;
        APIServices api;
        public CompaniesModel CompanyResponse;
        /// <summary>
        /// Checked in the finally block of PerformSaveReport; a non-null value triggers the success
        /// alert and the navigation back.
        /// </summary>
        public ReportResponse PostResponse;
        /// <summary>
        /// ExpenseColors maps a category id to an image name and an HTML color. ExpenseTypes
        /// supplies localized type names. ReasonTypesResponse feeds the reason picker. All three
        /// come from LoadInfo and must be non-null before any rows are built.
        /// </summary>
        EnumeratedResponse ExpenseColors;
        EnumeratedResponse ExpenseTypes;
        EnumeratedResponse ReasonTypesResponse;

        /// <summary>
        /// Swipe colors that also encode state: a Gray row sits in the included list and swiping
        /// excludes it, while a Green row sits in the excluded list. PerformSwipeExpense picks its
        /// direction by comparing a row's SwipeColor with Gray.
        /// </summary>
        string Green = "#FF90EE90";
        string Gray = "#FFD3D3D3";

        /// <summary>
        /// True until LoadInfo has built the rows and picked the first currency. While it is true,
        /// LoadExpensesToDisplay preselects from ExpensesIDsToAutomaticFill; afterwards it follows
        /// the IsRemoved flags that the swipes set.
        /// </summary>
        bool FirstTimeLoading = true;

        #endregion

        #region Properties

        public string JsonCurrencys
        {
            get
            {
                return jsonCurrencys;
            }
            set
            {
                // A null query value becomes an empty string before unescaping. The currencies are
                // deserialized at once, so CurrencysList is filled as soon as Shell applies the
                // parameter, which happens before GetAllExpensesList looks up a currency in it.
                this.jsonCurrencys = System.Uri.UnescapeDataString(value ?? string.Empty);
                DescerializeCurrencys(jsonCurrencys);
            }
        }

        /// <summary>
        /// Reads the expense JSON that was left in SecureStorage under a fixed key and parses it
        /// into AllExpenses. On success it deletes the key and seeds FromDate. On any exception it
        /// logs to App Center, shows an alert and pops back one Shell level.
        /// </summary>
        public async Task DescerializeExpenses()
        {
            bool error = false;
            try
            {
                string jsonExpenses = await SecureStorage.GetAsync("jsonExpenses_ToNewReport");

                if (!string.IsNullOrEmpty(jsonExpenses))
                {
                    // The stored text goes through ReplaceSpecialCharactersToDeserialize before
                    // JSON parsing.
                    jsonExpenses = ReplaceSpecialCharactersToDeserialize(jsonExpenses);

                    AllExpenses = JsonConvert.DeserializeObject<List<Expense>>(jsonExpenses);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                // The storage entry is removed only when reading and parsing succeeded. A null or
                // empty stored value also counts as success, so it is removed too, and AllExpenses
                // stays null.
                if (!error)
                {
                    SecureStorage.Remove("jsonExpenses_ToNewReport");

                    if (AllExpenses != null && AllExpenses.Count > 0)
                    {
                        int lastElement = AllExpenses.Count;
                        // AllExpenses is assumed to be newest-first, so the last element holds the
                        // oldest date and becomes the start of the range. An empty list takes the
                        // else branch below.
                        FromDate = DateTime.ParseExact(AllExpenses[lastElement - 1].Date, "yyyy-MM-dd", null);
                    }
                    else
                    {
                        // With no expenses, the range starts today, matching the constructor
                        // default.
                        FromDate = DateTime.Now;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Major Failure, please try again in a moment or contact support! 'support@company.example'", AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }

            }
        }
        /// <summary>
        /// Replaces CurrencysList with a new collection on each call instead of merging into the
        /// old one.
        /// </summary>
        public void DescerializeCurrencys(string strCurrJson)
        {
            {
                CurrencysList = JsonConvert.DeserializeObject<ObservableCollection<CurrencyItem>>(strCurrJson);
            }
        }

        #region Expenses Automatic Fill

        /// <summary>
        /// Expects a JSON array of ints such as "[31,18,5]". An empty value leaves
        /// ExpensesIDsToAutomaticFill unchanged, which is null unless it was set earlier.
        /// </summary>
        public string JsonExpensesSelected
        {
            get
            {
                return this.jsonExpensesSelected;
            }
            set
            {
                this.jsonExpensesSelected = System.Uri.UnescapeDataString(value ?? string.Empty);

                if (!String.IsNullOrEmpty(jsonExpensesSelected))
                {
                    this.ExpensesIDsToAutomaticFill = JsonConvert.DeserializeObject<List<int>>(jsonExpensesSelected);
                }
            }
        }

        #endregion

        /// <summary>
        /// The current culture's short date pattern, captured once in the constructor for the date
        /// pickers to bind to.
        /// </summary>
        public string FormatDate { get; set; }
        #endregion

        #region Commands

        /// <summary>
        /// SwipeExpense receives the swiped ExpenseListITEM as its command parameter; ClosePop
        /// takes none.
        /// </summary>
        public Command SwipeExpense { get; }
        public Command ClosePop { get; }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates every collection up front so the later Clear, Add and Remove calls never meet a
        /// null list. ExpVisible starts false, so the FromDate and ToDate setters neither validate
        /// nor reload until a currency has been chosen.
        /// </summary>
        public AddReportViewModel()
        {
            BlueCompany = Color.FromHex("#00509F");
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            CompanysList = new ObservableCollection<CompaniesItem>();
            ExpensesToDisplay = new ObservableCollection<ExpenseListITEM>();
            ExpensesToAdd = new ObservableCollection<ExpenseListITEM>();
            ExpensesRemoved = new ObservableCollection<ExpenseListITEM>();
            ReportModel = new AddReportModel();
            SwipeExpense = new Command<ExpenseListITEM>(PerformSwipeExpense);
            ClosePop = new Command(PerformClosePop);
            Remarks = "";
            Suffix = "";
            AdvanceEnabled = false;
            Ready = false;
            ExpVisible = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ignored while the base view model reports Busy. Otherwise it validates the form, copies
        /// the form values into ReportModel, posts it for the current employee and handles the
        /// result in the finally block.
        /// </summary>
        private async void PerformSaveReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (checkRequierements())
            {
                UserDialogs.Instance.ShowLoading(AppResources.CreatingReport);

                // These dereferences depend on checkRequierements having confirmed that the
                // company, reason, currency and title are set.
                ReportModel.CompanyId = SelectedCompany.Id;
                ReportModel.Name = TitleTxt.Trim();
                ReportModel.ReasonId = ReasonTypeSelected.Id;
                ReportModel.StartDate = FromDate.ToString("yyyy-MM-dd");
                ReportModel.EndDate = ToDate.ToString("yyyy-MM-dd");
                ReportModel.CurrencyId = SelectedCurrency.Id;
                ReportModel.Advances = Advance;
                // A new list on each save, so IDs from an earlier attempt do not pile up. An empty
                // included list sends an empty list.
                ReportModel.ExpenseIdList = new List<int>();
                if (ExpensesToAdd.Count > 0)
                {
                    foreach (ExpenseListITEM exp in ExpensesToAdd)
                    {
                        ReportModel.ExpenseIdList.Add(exp.ID);
                    }
                }
                ReportModel.Remarks = Remarks;
                // InvariantCulture keeps the 24-hour "yyyy-MM-dd HH:mm" text the same on every
                // device locale.
                ReportModel.CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                ReportModel.CreatorId = UserID;

                try
                {
                    // IDEmployee and UserID were filled by GetIDEmployee and GetUserID during
                    // OnAppearing.
                    PostResponse = await api.PostNewReport(ReportModel, IDEmployee);
                }
                catch (Exception ex)
                {
                    PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }

                finally
                {
                    // The loading dialog is hidden whether the post succeeded or threw.
                    UserDialogs.Instance.HideLoading();

                    if (PostResponse != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportSuccess, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        /// <summary>
        /// Checks every rule without stopping at the first failure, so all missing fields light up
        /// at once. Each error flag is cleared by the setter of its own field when the user edits
        /// it; for example, choosing a company resets CompanyError.
        /// </summary>
        public bool checkRequierements()
        {
            bool haveAllFields = true;
            // Equal dates are a valid one-day range; only an end before the start fails.
            if (ToDate < FromDate)
            {
                ErrorDates = AppResources.ErrorDates;
                DisplayErrorDates = true;
                haveAllFields = false;
            }

            if (SelectedCompany == null)
            {
                CompanyError = true;
                haveAllFields = false;
            }

            if (SelectedCurrency == null)
            {
                CurrencyError = true;
                haveAllFields = false;
            }

            if (ReasonTypeSelected == null)
            {
                ErrorNoReason = true;
                haveAllFields = false;
            }

            // A title of only spaces fails here, and PerformSaveReport trims the title before
            // sending it.
            if (string.IsNullOrWhiteSpace(TitleTxt))
            {
                TitleError = true;
                haveAllFields = false;
            }

            return haveAllFields;
        }

        /// <summary>
        /// The order matters. Expenses must be in AllExpenses before LoadInfo builds rows from
        /// them. The null check skips the SecureStorage read when the page appears again, because
        /// the key was already removed after the first successful read.
        /// </summary>
        public async void OnAppearing()
        {

            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                // Shows the impersonated user's name after the localized "identified as" prefix.
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if(AllExpenses==null)
            {
                await DescerializeExpenses();
            }
            await GetIDEmployee();
            await GetUserID();
            await LoadInfo();
          
        }

        /// <summary>
        /// Takes the two-letter code of the current UI culture and falls back to "en" when the
        /// first expense type value has no name in that language. Only that single value is
        /// checked, and LoadReasonTypesList then indexes reason names with the chosen code.
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!ExpenseTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }

        }

        /// <summary>
        /// Fetches the three enumerations and the company list in sequence. Any failure shows the
        /// no-connection popup and logs the error. The finally block continues only when all four
        /// responses are present and otherwise leaves the page.
        /// </summary>
        public async Task LoadInfo()
        {
            try
            {
                ExpenseColors = await api.GetEnumerated(88);
                ExpenseTypes = await api.GetEnumerated((int)EnumeratedID.ExpenseTypes);
                ReasonTypesResponse = await api.GetEnumerated(104);
                CompanyResponse = await api.CompaniesInfo();
            }
            catch (System.Exception ex)
            {
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // A request that throws skips the ones after it, so they stay null and the page
                // navigates back.
                if (CompanyResponse != null && ExpenseColors != null && ExpenseTypes != null && ReasonTypesResponse != null)
                {
                    Get2LettersISO();
                    // Only entries with IsCompany equal to 1 are offered. Each is copied with its
                    // ISO code turned into an image name, for example "ES" becomes "flag_ES".
                    foreach (CompaniesItem item in CompanyResponse.Companies)
                    {
                        if (item.IsCompany == 1)
                        {
                            var company = new CompaniesItem();
                            company.Abbreviation = item.Abbreviation;
                            company.Id = item.Id;
                            company.CountryISO2 = "flag_" + item.CountryISO2;

                            CompanysList.Add(company);
                        }
                    }

                    // GetAllExpensesList is async void but awaits only inside its catch, so it
                    // runs to completion here. Its assignment to SelectedCurrency reloads the
                    // lists while FirstTimeLoading is still true, which is what lets the
                    // preselected IDs apply before the flag is cleared on the next line.
                    GetAllExpensesList();
                    LoadReasonTypesList();
                    FirstTimeLoading = false;
                    await Task.Delay(150);
                    Ready = true;
                    SendButtonVisible = true;
                    
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }

                // Hides the loading dialog on both paths, including the path that navigates back.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds the reason picker from the in-use entries of the first enumeration only, naming
        /// each in TwoLetterISO. For that reason it must run after Get2LettersISO.
        /// </summary>
        public void LoadReasonTypesList()
        {
            ReasonTypesList = new List<EnumeratedItem>();

            foreach (Value reason in ReasonTypesResponse.Enumerated[0].Values)
            {
                if (reason.InUse)
                {
                    var EnumeratedItem = new EnumeratedItem();

                    EnumeratedItem.Id = reason.Id;
                    EnumeratedItem.Namel18N = reason.NameI18N[TwoLetterISO];

                    ReasonTypesList.Add(EnumeratedItem);
                }
            }
        }

        /// <summary>
        /// Turns AllExpenses into display rows sorted oldest first. It then sets the date range and
        /// currency from the preselected IDs, or otherwise from the oldest row. Exceptions are only
        /// logged and no alert is shown.
        /// </summary>
        public async void GetAllExpensesList()
        {
            if (AllExpenses != null)
            {
                if (AllExpenses.Count > 0)
                {
                    try
                    {
                        // With ascending order, ExpensesALL[0] is the oldest expense, and the else
                        // branch below takes its currency.
                        List<Expense> sortedBillsList = AllExpenses.OrderBy(exp => DateTime.ParseExact(exp.Date, "yyyy-MM-dd", CultureInfo.CurrentCulture)).ToList();

                        ExpensesALL = new ObservableCollection<ExpenseListITEM>();
                        foreach (Expense expense in sortedBillsList)
                        {
                            // The shown total includes the tip; for example, an amount of 20 and a
                            // tip of 2.5 give 22.5. ConvertIsDecimalOrNot turns it into the
                            // Tot_Amount string, which GetTotalExpense and GetBalance later parse
                            // back with the current culture.
                            double amounts = expense.Amount + expense.Tip;
                            ExpensesALL.Add(new ExpenseListITEM
                            {
                                ID = expense.Id,
                                Date = DateTime.ParseExact(expense.Date, "yyyy-MM-dd", CultureInfo.CurrentCulture).ToShortDateString(),
                                Summary = expense.Summary,
                                Tot_Amount = ConvertIsDecimalOrNot(amounts),
                                TypeName = ReturnExpenseType(expense.Type.Id),
                                Symbol = expense.Currency.Symbol,
                                PaymentImage = ReturnPaymentMethod(expense.PaymentMethod.Id),
                                PaymentIdType = expense.PaymentMethod.Id,
                                HtmlColor = ReturnHTMLColor(expense.Category.Id),
                                ImageName = ReturnExpenseTypeImage(expense.Category.Id),
                                IsRemoved = false,
                                IDCurr = expense.Currency.Id,
                                OriginalDate = expense.Date
                            });
                        }

                        // The last ID gives FromDate and the first gives ToDate; for example, IDs
                        // [31,18,5] take the start date from expense 5 and the end date from
                        // expense 31. Single throws if an ID matches no expense or more than one,
                        // and the catch below then logs it.
                        if (ExpensesIDsToAutomaticFill != null)
                        {
                            int idsReceivedCount = ExpensesIDsToAutomaticFill.Count() - 1;
                            var firstExpense = AllExpenses.Single(expense => expense.Id == ExpensesIDsToAutomaticFill[idsReceivedCount]);

                            FromDate = DateTime.ParseExact(firstExpense.Date, "yyyy-MM-dd", null);

                            var lastExpense = AllExpenses.Single(expense => expense.Id == ExpensesIDsToAutomaticFill[0]);
                            ToDate = DateTime.ParseExact(lastExpense.Date, "yyyy-MM-dd", null);

                            // The dates are set before the currency on purpose. While ExpVisible
                            // is still false the date setters do not reload, so the reload
                            // triggered by this currency assignment is the one that sees the final
                            // range.
                            SelectedCurrency = CurrencysList.Single(c => c.Id == firstExpense.Currency.Id);
                        }
                        else
                        {
                            SelectedCurrency = CurrencysList.Single(c => c.Id == ExpensesALL[0].IDCurr);
                        }



                    }
                    catch (Exception ex)
                    {

                        Crashes.TrackError(ex, await SendDataToAppCenter());

                    }
                }
            }
        }

        /// <summary>
        /// Ignored while Busy. Leaves directly when nothing counts as unsaved, and otherwise asks
        /// for confirmation and navigates back only on Yes.
        /// </summary>
        public async void PerformBackButtonPressed()
        {

            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (HaveDataUnSaved())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.UnsavedData,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Alert,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                            await Shell.Current.GoToAsync("..");
                    }
                });
            }
            else
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Only the title, company, reason and a positive advance count as unsaved input. The
        /// dates, currency, remarks and expense choices do not.
        /// </summary>
        private bool HaveDataUnSaved()
        {
            if (!String.IsNullOrEmpty(TitleTxt) || SelectedCompany != null || ReasonTypeSelected != null || Advance > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Restores the send button that PerformShowPopExpenses hid and refreshes the count shown
        /// on the form from the included list before closing the popup.
        /// </summary>
        public async void PerformClosePop()
        {
            SendButtonVisible = true;
            NumberOfExpenses = ExpensesToAdd.Count;
            await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Opens the include/exclude popup only when the date range is valid, expenses exist, at
        /// least one uses the selected currency and the range holds at least one of them. Each
        /// failed check shows a matching alert instead.
        /// </summary>
        private async void PerformShowPopExpenses()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (!DisplayErrorDates)
            {
                if (AllExpenses != null)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);
                    SendButtonVisible = false;
                    // Checks the currency across all expenses, ignoring the dates. Emptiness
                    // within the range is detected next by both lists being empty.
                    bool currencyExists = AllExpenses.Exists(exp => exp.Currency.Id == SelectedCurrency.Id);
                    if (currencyExists)
                    {
                        if (ExpensesRemoved.Count > 0 || ExpensesToAdd.Count > 0)
                        {
                            IncludedText = string.Format("{0} ({1})", AppResources.Included, ExpensesToAdd.Count);
                            ExcludedText = string.Format("{0} ({1})", AppResources.NotIncluded, ExpensesRemoved.Count);

                            // The popup always opens on the included tab with its rows colored
                            // Gray.
                            PerformIncTapped();
                            var popup = new AddReport_PopUpToManageExpenses(this);
                            await PopupNavigation.Instance.PushAsync(popup);

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("", AppResources.NoExpensesInThisDateRange, AppResources.Ok);
                        }

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.NoExpensesWithSelectedCurrency, AppResources.Ok);
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoExpenseToReport, AppResources.Ok);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.ErrorDates, AppResources.Ok);
            }
            // Runs on every path, including those where no loading dialog was shown.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Rebuilds the included and excluded lists for the current currency and range. It resets
        /// Advance and the total to zero first, so any advance typed earlier is cleared whenever
        /// the currency changes or a valid date change is made.
        /// </summary>
        public async void LoadExpensesToDisplay()
        {
            try
            {
                Advance = 0.0f;
                TotalExpenses = 0.0f;

                ExpensesToAdd.Clear();
                ExpensesRemoved.Clear();

                if (ExpensesALL != null)
                {
                    // On the first load, preselected IDs decide the split and the IsRemoved flags
                    // are ignored. On every later load the IsRemoved flags that
                    // PerformSwipeExpense set decide it, so swipe choices survive a change of
                    // range or currency.
                    if (FirstTimeLoading)
                    {
                        if (ExpensesIDsToAutomaticFill == null)
                        {
                            DefaultExpensesLoad();
                        }
                        else
                        {
                            foreach (ExpenseListITEM expense in ExpensesALL)
                            {
                                DateTime date = DateTime.ParseExact(expense.OriginalDate, "yyyy-MM-dd", null);
                                // A from-comparison of 0 or less means FromDate is on or before
                                // the date, and a to-comparison of 0 or more means ToDate is on or
                                // after it. Both ends are inclusive: a range from the 3rd to the
                                // 10th keeps an expense dated the 10th.
                                int comparacionFrom = DateTime.Compare(FromDate, date);
                                int comparacionTo = DateTime.Compare(ToDate, date);

                                if (comparacionTo >= 0 && comparacionFrom <= 0 && expense.IDCurr == SelectedCurrency.Id)
                                {
                                    if (ExpensesIDsToAutomaticFill.Contains(expense.ID))
                                    {
                                        ExpensesToAdd.Add(expense);
                                    }
                                    else
                                    {
                                        ExpensesRemoved.Add(expense);
                                    }
                                }

                            }
                        }


                    }
                    else
                    {
                        DefaultExpensesLoad();

                    }
                }

                // The count is taken from the rebuilt included list, and the currency symbol
                // becomes the suffix of the amount fields.
                NumberOfExpenses = ExpensesToAdd.Count;
                Suffix = SelectedCurrency.Symbol;

                GetTotalExpense();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

            }
        }

        /// <summary>
        /// Sorts the in-range rows of the selected currency by their IsRemoved flag. Rows of other
        /// currencies or outside the range end up in neither list.
        /// </summary>
        private void DefaultExpensesLoad()
        {
            foreach (ExpenseListITEM expense in ExpensesALL)
            {
                if (expense.IDCurr == SelectedCurrency.Id)
                {
                    DateTime date = DateTime.ParseExact(expense.OriginalDate, "yyyy-MM-dd", null);
                    int comparacionFrom = DateTime.Compare(FromDate, date);
                    int comparacionTo = DateTime.Compare(ToDate, date);

                    if (comparacionTo >= 0 && comparacionFrom <= 0)
                    {
                        if (!expense.IsRemoved)
                        {
                            ExpensesToAdd.Add(expense);
                        }
                        else
                        {
                            ExpensesRemoved.Add(expense);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sums Tot_Amount over the included rows, parsed with the current culture, whatever their
        /// payment method. The TotalExpenses setter rounds the sum to two decimals, and the balance
        /// is then recalculated.
        /// </summary>
        public void GetTotalExpense()
        {
            TotalExpenses = 0;
            foreach (ExpenseListITEM expense in ExpensesToAdd)
            {
                TotalExpenses = TotalExpenses + float.Parse(expense.Tot_Amount, CultureInfo.CurrentCulture);
            }
            GetBalance();
        }
        /// <summary>
        /// Starts from the advance and subtracts every included row except those whose payment
        /// method id is 1624 or 1714. For example, an advance of 100 with rows of 30 and of 50 (the
        /// second paid by 1624) gives 70 and green; a negative result turns red.
        /// </summary>
        public void GetBalance()
        {
            Balance = Advance;

            foreach (ExpenseListITEM expense in ExpensesToAdd)
            {
                if (expense.PaymentIdType != 1624 && expense.PaymentIdType != 1714)
                    Balance = Balance - float.Parse(expense.Tot_Amount, CultureInfo.CurrentCulture);
            }

            if (Balance < 0)
            {
                BalanceColor = Color.Red;
            }
            else
            {
                BalanceColor = Color.Green;
            }
        }

        /// <summary>
        /// Moves a row between the two lists and mirrors the change in the IsRemoved flag of the
        /// row with the same ID in ExpensesALL, which later reloads read. The moved row keeps its
        /// old SwipeColor until its tab is shown again.
        /// </summary>
        private void PerformSwipeExpense(ExpenseListITEM expense)
        {
            if (expense.SwipeColor.Equals(Gray))
            {
                ExpensesToAdd.Remove(expense);
                ExpensesRemoved.Add(expense);

                foreach (ExpenseListITEM item in ExpensesALL)
                {
                    if(item.ID == expense.ID)
                    {
                        item.IsRemoved = true;
                        break;
                    }
                }
            }
            else
            {
                ExpensesRemoved.Remove(expense);
                ExpensesToAdd.Add(expense);

                foreach (ExpenseListITEM item in ExpensesALL)
                {
                    if (item.ID == expense.ID)
                    {
                        item.IsRemoved = false;
                        break;
                    }
                }
            }

            // Refreshes the tab captions with the new counts, for example "Included (4)", and then
            // the total and balance.
            IncludedText = string.Format("{0} ({1})", AppResources.Included, ExpensesToAdd.Count);
            ExcludedText = string.Format("{0} ({1})", AppResources.NotIncluded, ExpensesRemoved.Count);

            GetTotalExpense();

        }
        /// <summary>
        /// Marks every included row as Gray with the Exclude action, styles the included tab as
        /// active and shows the included list.
        /// </summary>
        private void PerformIncTapped()
        {
            if (ExpensesToAdd.Count > 0)
            {
                foreach (ExpenseListITEM expense in ExpensesToAdd)
                {
                    if (string.IsNullOrEmpty(expense.SwipeColor) || !expense.SwipeColor.Equals(Gray))
                    {
                        expense.SwipeColor = Gray;
                        expense.SwipeText = AppResources.Exclude;
                    }

                }
            }

            BottomText = AppResources.SwipesToRemove;

            IncColor = BlueCompany;
            IncFont = FontAttributes.Bold;
            TextIncColor = Color.White;

            NotIncColor = Color.White;
            NotIncFont = FontAttributes.None;
            TextNotIncColor = BlueCompany;

            // Assigns the collection itself, so later swipes that add to or remove from
            // ExpensesToAdd appear in the open list at once.
            ExpensesToDisplay = ExpensesToAdd;

        }
        /// <summary>
        /// The mirror of PerformIncTapped: it marks excluded rows Green with the Include action,
        /// styles the excluded tab as active and shows ExpensesRemoved.
        /// </summary>
        private void PerformNotIncTapped()
        {
            if (ExpensesRemoved.Count > 0)
            {
                foreach (ExpenseListITEM expense in ExpensesRemoved)
                {
                    if (string.IsNullOrEmpty(expense.SwipeColor) || !expense.SwipeColor.Equals(Green))
                    {
                        expense.SwipeText = AppResources.Include;
                        expense.SwipeColor = Green;

                    }

                }
            }

            BottomText = AppResources.SwipesToInclude;

            IncColor = Color.White;
            IncFont = FontAttributes.None;
            TextIncColor = BlueCompany;

            NotIncColor = BlueCompany;
            NotIncFont = FontAttributes.Bold;
            TextNotIncColor = Color.White;

            ExpensesToDisplay = ExpensesRemoved;

        }
        /// <summary>
        /// Linear scan of the first enumeration of ExpenseColors for the category id. Returns an
        /// empty string when nothing matches, as do the two lookups below.
        /// </summary>
        public string ReturnExpenseTypeImage(int id)
        {
            string image = "";
            foreach (Value value in ExpenseColors.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    image = value.ImageName;
                    break;
                }
            }
            return image;
        }
        /// <summary>
        /// Looks up the type by id in ExpenseTypes and returns its name in the user's language
        /// through NameInLanguage.
        /// </summary>
        public string ReturnExpenseType(int Id)
        {
            string expenseType = "";
            foreach (Value value in ExpenseTypes.Enumerated[0].Values)
            {
                if (value.Id == Id)
                {
                    expenseType = NameInLanguage(value.NameI18N);
                    break;
                }
            }
            return expenseType;
        }
        public string ReturnHTMLColor(int id)
        {
            string color = "";
            foreach (Value value in ExpenseColors.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    color = value.HtmlColor;
                    break;
                }
            }
            return color;
        }

        #endregion

        #region Variables

        bool _sendButtonVisible;
        float _advance;
        string _title;
        List<Expense> _allExpenses;
        bool _expVisible;
        bool _advanceEnabled;
        string _remarks;
        float _totalExpenses;
        bool _titleError;
        ObservableCollection<CurrencyItem> _currencyList;
        CurrencyItem _selectedCurrency;
        bool _currencyError;
        ObservableCollection<CompaniesItem> _companysList;
        bool _displayErrorDates;
        string _errorDates;
        CompaniesItem _selectedCompany;
        bool _companyError;
        DateTime _fromDate;
        DateTime _toDate;
        bool _ready;
        int _numberOfExpenses;
        string _suffix;
        /// <summary>
        /// _expensesToAll backs ExpensesALL, and the other three back the displayed, excluded and
        /// included lists.
        /// </summary>
        ObservableCollection<ExpenseListITEM> _expensesToDisplay, _expensesToAll, _expensesRemoved, _expensesToAdd;
        Command sendReport;
        Command showExpenses;

        FontAttributes _incFont;
        FontAttributes _notIncFont;
        Command incTapped;
        Command notIncTapped;
        string _bottomText;
        float _balance;
        List<EnumeratedItem> _reasonTypesList;
        EnumeratedItem _reasonTypeSelected;
        bool _errorNoReason;
        string _includedText;
        string _excludedText;
        Command backButtonPressed;
        #endregion

        #region Commands

        /// <summary>
        /// Commands are created lazily on first access and then reused.
        /// </summary>
        public ICommand SendReport => sendReport ?? (sendReport = new Command(PerformSaveReport));
        public ICommand ShowExpenses => showExpenses ?? (showExpenses = new Command(PerformShowPopExpenses));


        public bool SendButtonVisible
        {
            get => _sendButtonVisible;
            set => SetProperty(ref _sendButtonVisible, value);
        }

        /// <summary>
        /// Stored rounded to two decimals, so 12.347 becomes 12.35. Every assignment recomputes the
        /// balance, including the reset to zero made by LoadExpensesToDisplay.
        /// </summary>
        public float Advance
        {
            get => _advance;
            set
            {
                SetProperty(ref _advance, (float)Math.Round(value, 2));
                GetBalance();
            }

        }

        /// <summary>
        /// Typing into the title clears a title error raised by checkRequierements.
        /// </summary>
        public string TitleTxt
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                if (TitleError)
                {
                    TitleError = false;
                }
            }

        }

        public List<Expense> AllExpenses
        {
            get => _allExpenses;
            set => SetProperty(ref _allExpenses, value);
        }

        public bool ExpVisible
        {
            get => _expVisible;
            set => SetProperty(ref _expVisible, value);
        }

        public bool AdvanceEnabled
        {
            get => _advanceEnabled;
            set => SetProperty(ref _advanceEnabled, value);
        }

        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        public float TotalExpenses
        {
            get => _totalExpenses;
            set => SetProperty(ref _totalExpenses, (float)Math.Round(value, 2));
        }

        public bool TitleError
        {
            get => _titleError;
            set => SetProperty(ref _titleError, value);
        }

        public ObservableCollection<CurrencyItem> CurrencysList
        {
            get => _currencyList;
            set => SetProperty(ref _currencyList, value);
        }

        /// <summary>
        /// Every assignment rebuilds the lists, even when the same currency is chosen again. The
        /// order is: clear the suffix, enable the advance field, store the currency, reload (which
        /// sets the new suffix and resets the advance), then set ExpVisible so later date edits
        /// validate and reload.
        /// </summary>
        public CurrencyItem SelectedCurrency
        {
            get => _selectedCurrency;
            set
            {
                Suffix = "";
                AdvanceEnabled = true;
                SetProperty(ref _selectedCurrency, value);
                LoadExpensesToDisplay();
                ExpVisible = true;
                if (CurrencyError)
                {
                    CurrencyError = false;
                }
            }

        }

        public bool CurrencyError
        {
            get => _currencyError;
            set => SetProperty(ref _currencyError, value);
        }

        public ObservableCollection<CompaniesItem> CompanysList
        {
            get => _companysList;
            set => SetProperty(ref _companysList, value);
        }

        public bool DisplayErrorDates
        {
            get => _displayErrorDates;
            set => SetProperty(ref _displayErrorDates, value);
        }

        public string ErrorDates
        {
            get => _errorDates;
            set => SetProperty(ref _errorDates, value);
        }

        public CompaniesItem SelectedCompany
        {
            get => _selectedCompany;
            set
            {
                SetProperty(ref _selectedCompany, value);
                if (CompanyError)
                {
                    CompanyError = false;
                }
            }
        }

        public bool CompanyError
        {
            get => _companyError;
            set => SetProperty(ref _companyError, value);
        }

        /// <summary>
        /// The value is stored before the check, so an invalid start date stays selected while the
        /// error is shown. When ExpVisible is true, a start after ToDate raises the date error and
        /// keeps the current lists; otherwise it clears the error and reloads.
        /// </summary>
        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
                SetProperty(ref _fromDate, value);
                if (ExpVisible)
                {
                    int comparision = DateTime.Compare(value, ToDate);
                    if (comparision > 0)
                    {
                        DisplayErrorDates = true;
                        ErrorDates = AppResources.ErrorDates;
                    }
                    else
                    {
                        DisplayErrorDates = false;
                        LoadExpensesToDisplay();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FromDate: an end before FromDate raises the date error, and any other end date
        /// clears it and reloads, but only once ExpVisible is true.
        /// </summary>
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
                SetProperty(ref _toDate, value);
                if (ExpVisible)
                {
                    int compare = DateTime.Compare(value, FromDate);
                    if (compare < 0)
                    {
                        DisplayErrorDates = true;
                        ErrorDates = AppResources.ErrorDates;
                    }
                    else
                    {
                        DisplayErrorDates = false;
                        LoadExpensesToDisplay();
                    }
                }
            }
        }

        public bool Ready
        {
            get => _ready;
            set => SetProperty(ref _ready, value);
        }

        /// <summary>
        /// The included count shown on the form, refreshed by LoadExpensesToDisplay and when the
        /// popup closes.
        /// </summary>
        public int NumberOfExpenses
        {
            get => _numberOfExpenses;
            set => SetProperty(ref _numberOfExpenses, value);
        }

        public string Suffix
        {
            get => _suffix;
            set => SetProperty(ref _suffix, value);
        }

        /// <summary>
        /// Always points at either ExpensesToAdd or ExpensesRemoved, whichever tab was tapped last.
        /// </summary>
        public ObservableCollection<ExpenseListITEM> ExpensesToDisplay
        {
            get => _expensesToDisplay;
            set => SetProperty(ref _expensesToDisplay, value);
        }

        public ObservableCollection<ExpenseListITEM> ExpensesALL
        {
            get => _expensesToAll;
            set => SetProperty(ref _expensesToAll, value);
        }

        public ObservableCollection<ExpenseListITEM> ExpensesRemoved
        {
            get => _expensesRemoved;
            set => SetProperty(ref _expensesRemoved, value);
        }

        public ObservableCollection<ExpenseListITEM> ExpensesToAdd
        {
            get => _expensesToAdd;
            set => SetProperty(ref _expensesToAdd, value);
        }
        public FontAttributes IncFont
        {
            get => _incFont;
            set => SetProperty(ref _incFont, value);
        }
        public FontAttributes NotIncFont
        {
            get => _notIncFont;
            set => SetProperty(ref _notIncFont, value);
        }

        Color _incColor;
        public Color IncColor
        {
            get => _incColor;
            set => SetProperty(ref _incColor, value);
        }
        Color _notIncColor;
        public Color NotIncColor
        {
            get => _notIncColor;
            set => SetProperty(ref _notIncColor, value);
        }
        Color _textIncColor;
        public Color TextIncColor
        {
            get => _textIncColor;
            set => SetProperty(ref _textIncColor, value);
        }
        Color _textNotIncColor;
        public Color TextNotIncColor
        {
            get => _textNotIncColor;
            set => SetProperty(ref _textNotIncColor, value);
        }
        public ICommand IncTapped => incTapped ?? (incTapped = new Command(PerformIncTapped));
        public ICommand NotIncTapped => notIncTapped ?? (notIncTapped = new Command(PerformNotIncTapped));
        public string BottomText
        {
            get => _bottomText;
            set => SetProperty(ref _bottomText, value);
        }
        /// <summary>
        /// Rounded to two decimals on every set; GetBalance is the only method here that writes it.
        /// </summary>
        public float Balance
        {
            get => _balance;
            set
            {
                SetProperty(ref _balance, (float)Math.Round(value, 2));
            }
        }

        Color _balanceColor;
        public Color BalanceColor
        {
            get => _balanceColor;
            set => SetProperty(ref _balanceColor, value);
        }

        public List<EnumeratedItem> ReasonTypesList
        {
            get => _reasonTypesList;
            set => SetProperty(ref _reasonTypesList, value);
        }

        /// <summary>
        /// Choosing a reason clears the error raised when none was selected.
        /// </summary>
        public EnumeratedItem ReasonTypeSelected
        {
            get => _reasonTypeSelected;
            set
            {
                SetProperty(ref _reasonTypeSelected, value);
                if (ErrorNoReason)
                {
                    ErrorNoReason = false;
                }
            }
        }

        public bool ErrorNoReason
        {
            get => _errorNoReason;
            set => SetProperty(ref _errorNoReason, value);
        }

        /// <summary>
        /// Tab captions in the form "label (count)", rebuilt when the popup opens and after each
        /// swipe.
        /// </summary>
        public string IncludedText
        {
            get => _includedText;
            set => SetProperty(ref _includedText, value);
        }

        public string ExcludedText
        {
            get => _excludedText;
            set => SetProperty(ref _excludedText, value);
        }

        /// <summary>
        /// Bound to the page's back action so unsaved input triggers the confirmation dialog before
        /// leaving.
        /// </summary>
        public ICommand BackButtonPressed => backButtonPressed ?? (backButtonPressed = new Command(PerformBackButtonPressed));

        #endregion



    }
}

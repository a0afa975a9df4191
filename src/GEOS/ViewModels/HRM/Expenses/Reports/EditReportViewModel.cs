/*
 * Edits one saved expense report on a page. The report arrives as JSON in secure storage, and the
 * catalogs, companies and meal budgets come from APIServices. The form, the included and
 * not-included expense lists, the totals, the balance and the budget figures are exposed for
 * binding. Swipes in the expense popup move items between the two lists, after which
 * GetTotalExpense and then GetBalance refresh the figures. Saving, and sending with unsaved
 * changes, pass VerifyStatus and ValidRequirements before ApplyChanges builds the PUT body. The
 * date setters, budget checks, conversion and charts all read IncludedExpensesList and
 * BudgetPerEmployee, which OnAppearing must load first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DevExpress.XamarinForms.Charts;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Core;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.HRM.Expenses.Reports;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    public class EditReportViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// The report being edited, read once by DeserializeReport. Its stored values are the
        /// baseline that CheckChanges compares the form against, and the values that DeleteReport
        /// sends back unchanged. ReloadExpensesOfReport replaces only its Expenses, so every other
        /// field keeps what was read from storage.
        /// </summary>
        Models.ReportModel Report;
        APIServices api;
        /// <summary>
        /// Search result kept by ReloadExpensesOfReport. Only the entry whose Id matches Report.Id
        /// is used, and only for its expense list.
        /// </summary>
        ReportsResponse ReportReloaded;
        /// <summary>
        /// Last response of LoadExpensesOfUser. A non-null value, together with
        /// LastFromDateSearchInExpenses still equal to FromDate, lets LoadNotIncludedExpenses reuse
        /// the previous fetch instead of calling the API again.
        /// </summary>
        UserExpenses AllExpenses;
        /// <summary>
        /// Company list from the API. It is one of the five catalogs that OnAppearing checks to
        /// choose between a full load and a reload of this report's expenses only.
        /// </summary>
        CompaniesModel CompanyResponse;
        /// <summary>
        /// Request body reused by every edit PUT, whether it comes from saving or from
        /// save-and-send. ApplyChanges overwrites each field it sets before every request, so no
        /// value from an earlier attempt is carried into the next one.
        /// </summary>
        EditReportModel EditedReport;
        /// <summary>
        /// Set back to null before each PUT, so a non-null value in the finally block means the
        /// request returned instead of throwing.
        /// </summary>
        GenericResponse PutResponse;
        /// <summary>
        /// Rates for FromDate..ToDate, fetched by PerformConversionCommand and read by
        /// ConverterToPrefCurrency. Both date setters clear it, so the next conversion fetches
        /// rates for the new range.
        /// </summary>
        CurrencyConversions CurrencyConversions;
        /// <summary>
        /// All meal budgets from the API. LoadDailyBudget filters them by company and employee
        /// profile into BudgetPerEmployee.
        /// </summary>
        Models.HRM.MealBudgetsResponse MealBudgetsResponse;
        EnumeratedResponse ExpenseCategories;
        EnumeratedResponse ExpenseTypes;
        /// <summary>
        /// ARGB hex strings written to each item's SwipeColor. They also act as markers:
        /// PerformSwipeExpense moves an item out of the report when its color equals Gray and into
        /// it otherwise. Changing either value therefore changes which way a swipe goes.
        /// </summary>
        string Green = "#FF90EE90";
        string Gray = "#FFD3D3D3";
        EnumeratedResponse ReasonTypesResponse;
        /// <summary>
        /// Short date pattern of the device culture at construction time. Dates exchanged with the
        /// server use fixed patterns instead: yyyy-MM-dd for the report and its expenses, and
        /// dd-MM-yyyy for the expense search.
        /// </summary>
        public string FormatDate { get; set; }
        /// <summary>
        /// Declared as Command but created as Command&lt;ExpenseListITEM&gt; in the constructor, so
        /// the swipe binding must pass the swiped item as the command parameter.
        /// </summary>
        public Command SwipeExpense { get; }
        public Command ClosePopExpenses { get; }
        public Command OpenPopMealBudget { get; }
        public Command<int> OpenExpense { get; }

        #region Tab de Expenses By Type
        FontAttributes _expenseTypesTabFont;
        FontAttributes _expenseCatTabFont;
        bool _isExpensesByTypeTabVisible;
        bool _isExpenseCategoriesTabVisible;
        /// <summary>
        /// One ChartItem per category of the included expenses, rebuilt by BuildDonutCharts each
        /// time the charts popup opens. LoadDonutCharts walks it in order for both the palette and
        /// the legend, so index i of each refers to the same category.
        /// </summary>
        List<ChartItem> ExpensesByCategry_ChartItems;
        /// <summary>
        /// Slice colors parsed from the chart items' hex colors, added in the same order as the
        /// items.
        /// </summary>
        List<Color> ExpensesByCategry_ColorsPallete;
        Color _expenseTypesTabColor;
        public Color ExpenseTypesTabColor
        {
            get => _expenseTypesTabColor;
            set => SetProperty(ref _expenseTypesTabColor, value);
        }
        Color _expenseCatTabColor;
        public Color ExpenseCatTabColor
        {
            get => _expenseCatTabColor;
            set => SetProperty(ref _expenseCatTabColor, value);
        }
        public FontAttributes ExpenseTypesTabFont
        {
            get => _expenseTypesTabFont;
            set => SetProperty(ref _expenseTypesTabFont, value);
        }
        public FontAttributes ExpenseCatTabFont
        {
            get => _expenseCatTabFont;
            set => SetProperty(ref _expenseCatTabFont, value);
        }
        Color _expenseTypesTextTabColor;
        public Color ExpenseTypesTextTabColor
        {
            get => _expenseTypesTextTabColor;
            set => SetProperty(ref _expenseTypesTextTabColor, value);
        }
        Color _expenseCatTextTabColor;
        public Color ExpenseCatTextTabColor
        {
            get => _expenseCatTextTabColor;

            set => SetProperty(ref _expenseCatTextTabColor, value);
        }
        string _expensesByCategory_ChartTitle;
        public string ExpensesByCategory_ChartTitle
        {
            get => _expensesByCategory_ChartTitle;
            set => SetProperty(ref _expensesByCategory_ChartTitle, value);
        }
        /// <summary>
        /// Legend rows for the category chart, one per chart item, each holding the name, image,
        /// amount and share of TotalExpenses.
        /// </summary>
        ObservableCollection<ChartLegend> _expensesByCategory_ChartLegend;
        public ObservableCollection<ChartLegend> ExpensesByCategory_ChartLegend
        {
            get => _expensesByCategory_ChartLegend;
            set => SetProperty(ref _expensesByCategory_ChartLegend, value);
        }
        /// <summary>
        /// Replaced rather than modified by LoadDonutCharts, so the binding receives a new style
        /// that carries the current palette.
        /// </summary>
        PieChartStyle _expensesByCategory_ChartStyle;
        public PieChartStyle ExpensesByCategory_ChartStyle
        {
            get => _expensesByCategory_ChartStyle;
            set => SetProperty(ref _expensesByCategory_ChartStyle, value);
        }

        /// <summary>
        /// Same as the category items, but grouped by expense type and colored from the type
        /// catalog. The legend built from them has no image.
        /// </summary>
        List<ChartItem> ExpensesByType_ChartItems;
        List<Color> ExpensesByType_ColorsPallete;

        string _expensesByType_ChartTitle;
        public string ExpensesByType_ChartTitle
        {
            get => _expensesByType_ChartTitle;
            set => SetProperty(ref _expensesByType_ChartTitle, value);
        }
        ObservableCollection<ChartLegend> _expensesByType_ChartLegend;
        public ObservableCollection<ChartLegend> ExpensesByType_ChartLegend
        {
            get => _expensesByType_ChartLegend;
            set => SetProperty(ref _expensesByType_ChartLegend, value);
        }

        PieChartStyle _expensesByType_ChartStyle;
        public PieChartStyle ExpensesByType_ChartStyle
        {
            get => _expensesByType_ChartStyle;
            set => SetProperty(ref _expensesByType_ChartStyle, value);
        }
        #endregion

        /// <summary>
        /// Set by LoadDailyBudget to a CustomColorizerDailyBudget built from MaxBudget. It is
        /// replaced each time the budget is loaded, so it follows the converted daily amount.
        /// </summary>
        ICustomPointColorizer _colorizerDailyBudget;
        public ICustomPointColorizer ColorizerDailyBudget
        {
            get => _colorizerDailyBudget;
            set => SetProperty(ref _colorizerDailyBudget, value);
        }

        /// <summary>
        /// Daily meal budget rows. CheckDailyBudgetWarning fills it with the days that have meal
        /// expenses. When the budget popup opens, AddDaysWithoutMealExpenses adds the other days of
        /// the range and swaps in a new collection sorted by date.
        /// </summary>
        ObservableCollection<DayControlBudget> _daysControlBudget;
        public ObservableCollection<DayControlBudget> DaysControlBudget
        {
            get => _daysControlBudget;
            set => SetProperty(ref _daysControlBudget, value);
        }

        /// <summary>
        /// The Budget_ strings hold formatted figures for the meal budget popup, each followed by
        /// the currency symbol of the first included expense. PerformOpenPopMealBudget recomputes
        /// them from DaysControlBudget and WeeksControlBudget every time the popup opens.
        /// </summary>
        string _budget_Total;
        public string Budget_Total
        {
            get => _budget_Total;
            set => SetProperty(ref _budget_Total, value);
        }
        string _budget_TotalSpentExpenses;
        public string Budget_TotalSpentExpenses
        {
            get => _budget_TotalSpentExpenses;
            set => SetProperty(ref _budget_TotalSpentExpenses, value);
        }
        string _budget_TotalBalance;
        public string Budget_TotalBalance
        {
            get => _budget_TotalBalance;
            set => SetProperty(ref _budget_TotalBalance, value);
        }
        /// <summary>
        /// Green when the summed daily balance is zero or more, red when it is negative, as decided
        /// by ReturnColorGreenOrRed.
        /// </summary>
        Color _budget_BalanceColor;
        public Color Budget_BalanceColor
        {
            get => _budget_BalanceColor;
            set => SetProperty(ref _budget_BalanceColor, value);
        }

        string _budget_ExpensesAverage;
        public string Budget_ExpensesAverage
        {
            get => _budget_ExpensesAverage;
            set => SetProperty(ref _budget_ExpensesAverage, value);
        }
        /// <summary>
        /// Numeric form of Budget_ExpensesAverage, set in the same step.
        /// </summary>
        float _expensesAverageValue;
        public float ExpensesAverageValue
        {
            get => _expensesAverageValue;
            set => SetProperty(ref _expensesAverageValue, value);
        }
        /// <summary>
        /// Daily meal amount after any currency conversion, as a whole number. MaxBudgetText and
        /// the chart colorizer are both built from it.
        /// </summary>
        int _maxBudget;
        public int MaxBudget
        {
            get => _maxBudget;
            set => SetProperty(ref _maxBudget, value);
        }

        string _maxBudgetText;
        public string MaxBudgetText
        {
            get => _maxBudgetText;
            set => SetProperty(ref _maxBudgetText, value);
        }
        Color _budget_ExpensesAVGColor;
        public Color Budget_ExpensesAVGColor
        {
            get => _budget_ExpensesAVGColor;
            set => SetProperty(ref _budget_ExpensesAVGColor, value);
        }

        string _budget_WeekAverage;
        public string Budget_WeeksAverage
        {
            get => _budget_WeekAverage;
            set => SetProperty(ref _budget_WeekAverage, value);
        }
        /// <summary>
        /// Numeric form of Budget_WeeksAverage, averaged only over the weeks that have rows.
        /// </summary>
        float _weekAverageValue;
        public float WeeksAverageValue
        {
            get => _weekAverageValue;
            set => SetProperty(ref _weekAverageValue, value);
        }

        /// <summary>
        /// One row per week number that has meal expenses among the included ones, rebuilt by
        /// CheckWeekBudgetWarning. A week with no meals gets no row, even though GetBudgetPerWeek
        /// gives it a budget.
        /// </summary>
        ObservableCollection<WeekControlBudget> _weeksControlBudget;
        public ObservableCollection<WeekControlBudget> WeeksControlBudget
        {
            get => _weeksControlBudget;
            set => SetProperty(ref _weeksControlBudget, value);
        }

        string _budget_WeeksTotal;
        public string Budget_WeeksTotal
        {
            get => _budget_WeeksTotal;
            set => SetProperty(ref _budget_WeeksTotal, value);
        }
        string _budget_TotalSpentWeeks;
        public string Budget_TotalSpentWeeks
        {
            get => _budget_TotalSpentWeeks;
            set => SetProperty(ref _budget_TotalSpentWeeks, value);
        }
        string _budget_TotalWeeksBalance;
        public string Budget_TotalWeeksBalance
        {
            get => _budget_TotalWeeksBalance;
            set => SetProperty(ref _budget_TotalWeeksBalance, value);
        }
        Color _budget_WeeksBalanceColor;
        public Color Budget_WeeksBalanceColor
        {
            get => _budget_WeeksBalanceColor;
            set => SetProperty(ref _budget_WeeksBalanceColor, value);
        }

        /// <summary>
        /// Each budget check clears its flag first and sets it again only when a day or a week is
        /// over the limit, so a warning disappears once the expenses fit.
        /// </summary>
        bool _haveDaysOverLimitBudget;
        public bool HaveDaysOverLimitBudget
        {
            get => _haveDaysOverLimitBudget;
            set => SetProperty(ref _haveDaysOverLimitBudget, value);
        }
        bool _haveWeeksOverLimitBudget;
        public bool HaveWeeksOverLimitBudget
        {
            get => _haveWeeksOverLimitBudget;
            set => SetProperty(ref _haveWeeksOverLimitBudget, value);
        }
        /// <summary>
        /// Messages that go with the flags above. They are rewritten only when a limit is exceeded,
        /// so while a flag is false its message may still hold the previous text.
        /// </summary>
        string _warningDaysOverLimitBudget;
        public string WarningDaysOverLimitBudget
        {
            get => _warningDaysOverLimitBudget;
            set => SetProperty(ref _warningDaysOverLimitBudget, value);
        }
        string _warningWeeksOverLimitBudget;
        public string WarningWeeksOverLimitBudget
        {
            get => _warningWeeksOverLimitBudget;
            set => SetProperty(ref _warningWeeksOverLimitBudget, value);
        }

        /// <summary>
        /// Meal budgets for the selected company and profile, rebuilt by LoadDailyBudget. The
        /// budget code reads only the first entry, and LoadDailyBudget converts that entry's
        /// DailyAmount into the report currency in place.
        /// </summary>
        List<MealBudget> _budgetPerEmployee;
        public List<MealBudget> BudgetPerEmployee
        {
            get => _budgetPerEmployee;
            set => SetProperty(ref _budgetPerEmployee, value);
        }
        /// <summary>
        /// Set when no budget matches the company and profile. Both budget checks and the meal
        /// budget popup test it first and show an error instead of computing anything.
        /// </summary>
        bool _dailyBudgetError;
        public bool DailyBudgetError
        {
            get => _dailyBudgetError;
            set => SetProperty(ref _dailyBudgetError, value);
        }

        /// <summary>
        /// Drives the popup for adding to or taking from the advance. PerformPlusPressed and
        /// PerformMinusPressed open it, OnAppearing closes it, and PerformOkPlusMinusBtn closes it
        /// only after an accepted change.
        /// </summary>
        bool _walletPopUp;
        public bool WalletPopUp
        {
            get => _walletPopUp;
            set
            {
                if (value)
                {
                    // Opening the popup always starts from 0, so a previous entry is not reused.
                    NewWalletValue = 0;
                }
                SetProperty(ref _walletPopUp, value);

            }
        }
        /// <summary>
        /// Either "+" or "-", set when the popup opens. PerformOkPlusMinusBtn adds only for "+" and
        /// subtracts in every other case.
        /// </summary>
        string _plusMinus_prefix;
        public string PlusMinusPrefix
        {
            get => _plusMinus_prefix;
            set => SetProperty(ref _plusMinus_prefix, value);
        }

        Color _plusMinus_Color;
        public Color PlusMinusColor
        {
            get => _plusMinus_Color;
            set => SetProperty(ref _plusMinus_Color, value);
        }

        /// <summary>
        /// Amount typed in the advance popup. The prefix above decides whether it is added to
        /// Advance or subtracted from it.
        /// </summary>
        float _newWalletValue;
        public float NewWalletValue
        {
            get => _newWalletValue;
            set => SetProperty(ref _newWalletValue, value);
        }

        /// <summary>
        /// Count of included expenses. It is set on load and when the expense popup closes, not on
        /// each swipe; during the popup the tab labels carry the live count instead.
        /// </summary>
        int _numberOfExpenses;
        public int NumberOfExpenses
        {
            get => _numberOfExpenses;
            set => SetProperty(ref _numberOfExpenses, value);
        }
        string _remarks;
        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        /// <summary>
        /// Advance paid for the report, in the report currency. GetBalance subtracts expenses from
        /// it, and ProgressBarOfBalance is measured against it.
        /// </summary>
        float _advance;
        public float Advance
        {
            get => _advance;
            set
            {
                // Rounds to 2 decimals before recalculating the balance. This setter also runs
                // from DisplayInfo before IncludedExpensesList is rebuilt, which is why GetBalance
                // tolerates a null list.
                SetProperty(ref _advance, ((float)System.Math.Round(value, 2)));
                GetBalance();
            }
        }

        /// <summary>
        /// Display-only values copied from Report in DisplayInfo.
        /// </summary>
        string _statusName;
        public string StatusName
        {
            get => _statusName;
            set => SetProperty(ref _statusName, value);
        }
        string _statusColor;
        public string StatusColor
        {
            get => _statusColor;
            set => SetProperty(ref _statusColor, value);
        }

        /// <summary>
        /// Currency symbol of the report, shown after the amounts.
        /// </summary>
        string _suffix;
        public string Suffix
        {
            get => _suffix;
            set => SetProperty(ref _suffix, value);
        }

        /// <summary>
        /// Built from Report.Currency in DisplayInfo. Its Id filters the user's expenses, its Code
        /// selects conversion rates, and its Name is passed to the send page.
        /// </summary>
        CurrencyItem _selectedCurrency;
        public CurrencyItem SelectedCurrency
        {
            get => _selectedCurrency;
            set => SetProperty(ref _selectedCurrency, value);
        }

        /// <summary>
        /// Text of the date error. DisplayErrorDates is the flag that blocks saving, the conversion
        /// and the expense popup until the dates fit the range and the included expenses.
        /// </summary>
        string _errorDates;
        public string ErrorDates
        {
            get => _errorDates;
            set => SetProperty(ref _errorDates, value);
        }
        bool _displayErrorDates;
        public bool DisplayErrorDates
        {
            get => _displayErrorDates;
            set => SetProperty(ref _displayErrorDates, value);
        }

        DateTime _toDate;
        /// <summary>
        /// End date of the report range. Its setter validates the range and the included expenses,
        /// and each failing check shows its own alert, so an assignment can open dialogs.
        /// </summary>
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
                _ = SetProperty(ref _toDate, value);
                // Any shown conversion depends on the date range, so a new date hides it and drops
                // the cached rates.
                if (ConversionIsVisible)
                {
                    ConversionIsVisible = false;
                }
                CurrencyConversions = null;

                // Checks run only once both dates are set. During DeserializeReport,
                // IncludedExpensesList is still null, so loading the stored dates never triggers
                // the expense checks or the week budget.
                if (value != default(DateTime))
                {
                    if (FromDate != default(DateTime))
                    {
                        // A negative result means the new end date is before FromDate. The expense
                        // checks are then skipped, and the error stays until a later date change
                        // passes.
                        if (DateTime.Compare(value, FromDate) < 0)
                        {
                            DisplayErrorDates = true;
                            ErrorDates = AppResources.ErrorDates;
                        }
                        else
                        {
                            // CheckDatesInCurrentExpensesList(1) has side effects: on failure it
                            // sets DisplayErrorDates and shows an alert itself. The error is
                            // cleared here only when every included expense is within the new
                            // range.
                            if (IncludedExpensesList != null && CheckDatesInCurrentExpensesList(1) && CheckDatesInCurrentExpensesList(0))
                            {
                                DisplayErrorDates = false;
                                // The week budget depends on both dates, so it is recomputed after
                                // a valid change. It is dispatched to the main thread, and the
                                // setter does not wait for it.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await CheckWeekBudgetWarning();
                                });
                            }
                        }
                    }
                }
            }
        }
        DateTime _fromDate;
        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
                _ = SetProperty(ref _fromDate, value);
                if (ConversionIsVisible)
                {
                    ConversionIsVisible = false;
                }
                CurrencyConversions = null;

                if (value != default(DateTime))
                {
                    if (ToDate != default(DateTime))
                    {
                        // A positive result means the new start date is after ToDate.
                        if (DateTime.Compare(value, ToDate) > 0)
                        {
                            DisplayErrorDates = true;
                            ErrorDates = AppResources.ErrorDates;
                        }
                        else
                        {
                            // Same as for ToDate, checking the new start date first.
                            if (IncludedExpensesList != null && CheckDatesInCurrentExpensesList(0) && CheckDatesInCurrentExpensesList(1))
                            {
                                DisplayErrorDates = false;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await CheckWeekBudgetWarning();
                                });
                            }
                        }
                    }
                }
            }
        }
        string _titleTxt;
        /// <summary>
        /// Report name. Typing clears the empty-title error that ValidRequirements raises, and
        /// ApplyChanges sends the name trimmed.
        /// </summary>
        public string TitleTxt
        {
            get => _titleTxt;
            set
            {
                _ = SetProperty(ref _titleTxt, value);
                if (ErrorTitle)
                    ErrorTitle = false;
            }
        }
        bool _errorTitle;
        public bool ErrorTitle
        {
            get => _errorTitle;
            set => SetProperty(ref _errorTitle, value);
        }

        ObservableCollection<CompaniesItem> _companysList;
        public ObservableCollection<CompaniesItem> CompanysList
        {
            get => _companysList;
            set => SetProperty(ref _companysList, value);
        }

        CompaniesItem _selectedCompany;
        public CompaniesItem SelectedCompany
        {
            get => _selectedCompany;
            set => SetProperty(ref _selectedCompany, value);
        }

        /// <summary>
        /// False while OnAppearing runs a full load. DisplayInfo sets it true last, after the
        /// budget load and a short delay.
        /// </summary>
        bool _ready;
        public bool Ready
        {
            get => _ready;
            set => SetProperty(ref _ready, value);
        }

        /// <summary>
        /// Expenses currently in the report. It stays null until DisplayInfo builds it and is
        /// replaced by each later DisplayInfo call, while swipes change it in place. The save body,
        /// totals, balance, budget checks and charts are all computed from it.
        /// </summary>
        ObservableCollection<ExpenseListITEM> _includedExpensesList;
        public ObservableCollection<ExpenseListITEM> IncludedExpensesList
        {
            get => _includedExpensesList;
            set => SetProperty(ref _includedExpensesList, value);
        }

        /// <summary>
        /// Expenses the user can add: unlinked expenses in the report currency within the date
        /// range, plus saved expenses of this report that were swiped out. It is filled when the
        /// expense popup opens.
        /// </summary>
        ObservableCollection<ExpenseListITEM> _notIncludedExpensesList;
        public ObservableCollection<ExpenseListITEM> NotIncludedExpensesList
        {
            get => _notIncludedExpensesList;
            set => SetProperty(ref _notIncludedExpensesList, value);
        }

        /// <summary>
        /// Holds the included collection or the not-included collection itself, not a copy,
        /// depending on the selected tab of the expense popup.
        /// </summary>
        ObservableCollection<ExpenseListITEM> _expensesToDisplay;
        public ObservableCollection<ExpenseListITEM> ExpensesToDisplay
        {
            get => _expensesToDisplay;
            set => SetProperty(ref _expensesToDisplay, value);
        }

        /// <summary>
        /// Every expense from the last LoadExpensesOfUser call that is in the report currency and
        /// has no linked report, whatever its date. CheckExpensesListChanged counts any of these
        /// found in the included list as an addition.
        /// </summary>
        ObservableCollection<ExpenseListITEM> _expensesWithoutLinkedReport;
        public ObservableCollection<ExpenseListITEM> ExpensesWithoutLinkedReport
        {
            get => _expensesWithoutLinkedReport;
            set => SetProperty(ref _expensesWithoutLinkedReport, value);
        }

        #region Buttons Funtionality (Includes/Excludes)
        /// <summary>
        /// The commands in this class are created on the first read of their property and reused
        /// afterwards.
        /// </summary>
        Command saveButton;
        Command deleteButton;
        FontAttributes _incFont;
        FontAttributes _notIncFont;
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
        Command incTapped;
        Command notIncTapped;
        string _bottomText;
        public ICommand SaveButton
        {
            get
            {
                return saveButton ?? (saveButton = new Command(PerformSaveButton));
            }
        }
        public ICommand DeleteButton
        {
            get
            {
                return deleteButton ?? (deleteButton = new Command(PerformDeleteButton));
            }
        }
        public ICommand IncTapped
        {
            get
            {
                return incTapped ?? (incTapped = new Command(PerformIncTapped));
            }
        }
        public ICommand NotIncTapped
        {
            get
            {
                return notIncTapped ?? (notIncTapped = new Command(PerformNotIncTapped));
            }
        }
        public string BottomText
        {
            get => _bottomText;
            set => SetProperty(ref _bottomText, value);
        }
        #endregion

        #region Tabs Funtionality (Daily/Weekly)
        FontAttributes _weeklyTabFont;
        FontAttributes _dailyTabFont;
        Command dailyTabTapped;
        Command weeklyTabTapped;
        /// <summary>
        /// Setting it also restyles the tab: the selected one is bold with white text on
        /// BlueCompany, the other one the reverse. PerformDailyTabTapped and PerformWeeklyTabTapped
        /// set the pair together.
        /// </summary>
        public bool IsDailyTabVisible
        {
            get => _isDailyTabVisible;
            set
            {
                SetProperty(ref _isDailyTabVisible, value);
                if (value)
                {
                    DailyTabFont = FontAttributes.Bold;
                    TextDailyTabColor = Color.White;
                    DailyTabColor = BlueCompany;
                }
                else
                {
                    DailyTabFont = FontAttributes.None;
                    TextDailyTabColor = BlueCompany;
                    DailyTabColor = Color.White;
                }
            }
        }

        public bool IsWeeklyTabVisible
        {
            get => _isWeeklyTabVisible;
            set
            {
                SetProperty(ref _isWeeklyTabVisible, value);
                if (value)
                {
                    WeeklyTabFont = FontAttributes.Bold;
                    TextWeeklyTabColor = Color.White;
                    WeeklyTabColor = BlueCompany;
                }
                else
                {
                    WeeklyTabFont = FontAttributes.None;
                    TextWeeklyTabColor = BlueCompany;
                    WeeklyTabColor = Color.White;
                }
            }
        }
        public FontAttributes WeeklyTabFont
        {
            get => _weeklyTabFont;
            set => SetProperty(ref _weeklyTabFont, value);
        }
        public FontAttributes DailyTabFont
        {
            get => _dailyTabFont;
            set => SetProperty(ref _dailyTabFont, value);
        }
        Color _weeklyTabColor;
        public Color WeeklyTabColor
        {
            get => _weeklyTabColor;
            set => SetProperty(ref _weeklyTabColor, value);
        }
        Color _dailyTabColor;
        public Color DailyTabColor
        {
            get => _dailyTabColor;
            set => SetProperty(ref _dailyTabColor, value);
        }
        Color _textWeeklyTabColor;
        public Color TextWeeklyTabColor
        {
            get => _textWeeklyTabColor;
            set => SetProperty(ref _textWeeklyTabColor, value);
        }
        Color _textDailyTabColor;
        public Color TextDailyTabColor
        {
            get => _textDailyTabColor;
            set => SetProperty(ref _textDailyTabColor, value);
        }
        #endregion

        Command showPopExpenses;
        public ICommand ShowPopExpenses
        {
            get
            {
                return showPopExpenses ?? (showPopExpenses = new Command(PerformShowPopExpenses));
            }
        }

        /// <summary>
        /// Fraction of the advance still left, set by GetBalance. Each set also picks the bar
        /// color, so callers assign only the value.
        /// </summary>
        float _progressBarOfBalance;
        public float ProgressBarOfBalance
        {
            get => _progressBarOfBalance;
            set
            {
                _ = SetProperty(ref _progressBarOfBalance, value);

                if (value <= 0.2)
                {
                    ColorProgressBarOfBalance = Color.Red;
                }
                else
                {
                    ColorProgressBarOfBalance = Color.FromHex("#4f9fd8");
                }
            }
        }
        Color _colorProgressBarOfBalance;
        public Color ColorProgressBarOfBalance
        {
            get => _colorProgressBarOfBalance;
            set => SetProperty(ref _colorProgressBarOfBalance, value);
        }

        /// <summary>
        /// Sum of the included amounts, rounded to 2 decimals on every set. GetTotalExpense adds
        /// through this setter one item at a time, so the rounding applies after each addition.
        /// </summary>
        float _totalExpenses;
        public float TotalExpenses
        {
            get => _totalExpenses;
            set => SetProperty(ref _totalExpenses, ((float)System.Math.Round(value, 2)));
        }

        /// <summary>
        /// Advance minus the included expenses except those with payment methods 1624 and 1714.
        /// GetBalance subtracts through this setter, rounding after each step.
        /// </summary>
        float _balance;
        public float Balance
        {
            get => _balance;
            set => SetProperty(ref _balance, ((float)System.Math.Round(value, 2)));
        }
        Color _balanceColor;
        public Color BalanceColor
        {
            get => _balanceColor;
            set => SetProperty(ref _balanceColor, value);
        }

        Command sendReport;
        public ICommand SendReport
        {
            get
            {
                return sendReport ?? (sendReport = new Command(PerformSendReport));
            }
        }

        Command conversionCommand;
        public ICommand ConversionCommand
        {
            get
            {
                return conversionCommand ?? (conversionCommand = new Command(PerformConversionCommand));
            }
        }
        /// <summary>
        /// Whether the converted figures are shown. GetBalance calls ConverterToPrefCurrency while
        /// it is true, so the converted values follow every balance change.
        /// </summary>
        bool _conversionIsVisible;
        public bool ConversionIsVisible
        {
            get => _conversionIsVisible;
            set
            {
                SetProperty(ref _conversionIsVisible, value);
                if (value)
                {
                    TitleConversion = AppResources.HideConversion;
                }
                else
                {
                    TitleConversion = AppResources.ShowConversion;
                }
            }
        }

        string _titleConversion;
        public string TitleConversion
        {
            get => _titleConversion;
            set => SetProperty(ref _titleConversion, value);
        }

        /// <summary>
        /// Strings formatted by ConverterToPrefCurrency, each ending with the preferred currency
        /// code.
        /// </summary>
        string _advanceConverted;
        public string AdvanceConverted
        {
            get => _advanceConverted;
            set => SetProperty(ref _advanceConverted, value);
        }
        string _totalExpensesConverted;
        public string TotalExpensesConverted
        {
            get => _totalExpensesConverted;
            set => SetProperty(ref _totalExpensesConverted, value);
        }
        string _balanceConverted;
        public string BalanceConverted
        {
            get => _balanceConverted;
            set => SetProperty(ref _balanceConverted, value);
        }
        Command okPlusMinusBtn;
        public ICommand OkPlusMinusBtn
        {
            get
            {
                return okPlusMinusBtn ?? (okPlusMinusBtn = new Command(PerformOkPlusMinusBtn));
            }
        }
        /// <summary>
        /// Reasons from the catalog that are in use, named in TwoLetterISO. The list is built once,
        /// then used by DisplayInfo to select the report's reason.
        /// </summary>
        List<EnumeratedItem> _reasonTypesList;
        public List<EnumeratedItem> ReasonTypesList
        {
            get => _reasonTypesList;
            set => SetProperty(ref _reasonTypesList, value);
        }
        EnumeratedItem _reasonTypeSelected;
        public EnumeratedItem ReasonTypeSelected
        {
            get => _reasonTypeSelected;
            set => SetProperty(ref _reasonTypeSelected, value);
        }

        string _headIconImage;
        public string HeadIconImage
        {
            get => _headIconImage;
            set => SetProperty(ref _headIconImage, value);
        }

        string _includedText;
        public string IncludedText
        {
            get => _includedText;
            set => SetProperty(ref _includedText, value);
        }
        string _excludedText;
        public string ExcludedText
        {
            get => _excludedText;
            set => SetProperty(ref _excludedText, value);
        }
        bool _isDailyTabVisible;
        bool _isWeeklyTabVisible;
        public ICommand DailyTabTapped
        {
            get
            {
                return dailyTabTapped ?? (dailyTabTapped = new Command(PerformDailyTabTapped));
            }
        }
        public ICommand WeeklyTabTapped
        {
            get
            {
                return weeklyTabTapped ?? (weeklyTabTapped = new Command(PerformWeeklyTabTapped));
            }
        }
        /// <summary>
        /// Set by each swipe, and cleared when the expense popup closes after the budgets have been
        /// recomputed.
        /// </summary>
        bool _haveChangesInExpenses;
        public bool HaveChangesInExpenses
        {
            get => _haveChangesInExpenses;
            set => SetProperty(ref _haveChangesInExpenses, value);
        }

        Command backButtonPressed;
        public ICommand BackButtonPressed
        {
            get
            {
                return backButtonPressed ?? (backButtonPressed = new Command(PerformBackButtonPressed));
            }
        }

        Command closePopMealBudget;
        public ICommand ClosePopMealBudget
        {
            get
            {
                return closePopMealBudget ?? (closePopMealBudget = new Command(PerformClosePopMealBudget));
            }
        }

        /// <summary>
        /// FromDate of the last expense fetch that returned data. It keeps its default value until
        /// the first such fetch.
        /// </summary>
        DateTime LastFromDateSearchInExpenses;

        Command openPopExpensesByCategory;
        public ICommand OpenPopExpensesByCategory
        {
            get
            {
                return openPopExpensesByCategory ?? (openPopExpensesByCategory = new Command(PerformOpenPopExpensesByCategory));
            }
        }

        Command expenseCategoriesTabTapped;
        public ICommand ExpenseCategoriesTabTapped
        {
            get
            {
                return expenseCategoriesTabTapped ?? (expenseCategoriesTabTapped = new Command(PerformExpenseCategoriesTabTapped));
            }
        }

        Command expensesByTypeTabTapped;
        public ICommand ExpensesByTypeTabTapped
        {
            get
            {
                return expensesByTypeTabTapped ?? (expensesByTypeTabTapped = new Command(PerformExpensesByTypeTabTapped));
            }
        }
        /// <summary>
        /// Styled like the daily and weekly tabs. The two chart tabs are set as a pair by their tap
        /// handlers.
        /// </summary>
        public bool IsExpensesByTypeTabVisible
        {
            get => _isExpensesByTypeTabVisible;
            set
            {
                SetProperty(ref _isExpensesByTypeTabVisible, value);
                if (value)
                {
                    ExpenseTypesTabFont = FontAttributes.Bold;
                    ExpenseTypesTextTabColor = Color.White;
                    ExpenseTypesTabColor = BlueCompany;
                }
                else
                {
                    ExpenseTypesTabFont = FontAttributes.None;
                    ExpenseTypesTextTabColor = BlueCompany;
                    ExpenseTypesTabColor = Color.White;
                }
            }
        }

        public bool IsExpenseCategoriesTabVisible
        {
            get => _isExpenseCategoriesTabVisible;
            set
            {
                SetProperty(ref _isExpenseCategoriesTabVisible, value);
                if (value)
                {
                    ExpenseCatTabFont = FontAttributes.Bold;
                    ExpenseCatTextTabColor = Color.White;
                    ExpenseCatTabColor = BlueCompany;
                }
                else
                {
                    ExpenseCatTabFont = FontAttributes.None;
                    ExpenseCatTextTabColor = BlueCompany;
                    ExpenseCatTabColor = Color.White;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates every collection except IncludedExpensesList, which stays null until DisplayInfo
        /// runs; the date setters and GetBalance check for that case.
        /// </summary>
        public EditReportViewModel()
        {
            BlueCompany = Color.FromHex("#00509F");
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            api = new APIServices();
            // The chained assignment sets all four flags to false. The ConversionIsVisible setter
            // also sets TitleConversion to the show text.
            ConversionIsVisible = DailyBudgetError = HaveDaysOverLimitBudget = HaveWeeksOverLimitBudget = false;

            CompanysList = new ObservableCollection<CompaniesItem>();
            ExpensesToDisplay = new ObservableCollection<ExpenseListITEM>();
            NotIncludedExpensesList = new ObservableCollection<ExpenseListITEM>();
            ExpensesWithoutLinkedReport = new ObservableCollection<ExpenseListITEM>();
            DaysControlBudget = new ObservableCollection<DayControlBudget>();
            WeeksControlBudget = new ObservableCollection<WeekControlBudget>();

            ExpensesByCategry_ChartItems = new List<ChartItem>();
            ExpensesByCategry_ColorsPallete = new List<Color>();
            ExpensesByCategory_ChartLegend = new ObservableCollection<ChartLegend>();
            ExpensesByCategory_ChartStyle = new PieChartStyle();
            ExpensesByCategory_ChartTitle = "";

            ExpensesByType_ChartItems = new List<ChartItem>();
            ExpensesByType_ColorsPallete = new List<Color>();
            ExpensesByType_ChartLegend = new ObservableCollection<ChartLegend>();
            ExpensesByType_ChartStyle = new PieChartStyle();
            ExpensesByType_ChartTitle = "";

            // The swipe, popup and open-expense commands are built here instead of lazily, as
            // their properties are get-only.
            SwipeExpense = new Command<ExpenseListITEM>(PerformSwipeExpense);
            ClosePopExpenses = new Command(PerformClosePopExpenses);
            OpenPopMealBudget = new Command(PerformOpenPopMealBudget);
            OpenExpense = new Command<int>(PerformOpenExpense);

            EditedReport = new EditReportModel();

            HaveChangesInExpenses = false;
        }
        #endregion

        #region Buttons Functions

        /// <summary>
        /// Saves in a fixed order: ignore while busy, require an editable status, require a change,
        /// validate, then build the body and PUT. No change gives a message, and a failed status or
        /// validation shows its own alert and stops.
        /// </summary>
        async void PerformSaveButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (VerifyStatus())
            {
                if (CheckChanges())
                {
                    if (ValidRequirements())
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Editing);
                        ApplyChanges();
                        PutResponse = null;

                        try
                        {
                            // Sends the whole report for Report.Id, including the full list of
                            // included expense IDs.
                            PutResponse = await api.EditReport(EditedReport, Report.Id);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are tracked in App Center with data from
                            // SendDataToAppCenter and then reported through the no-connection
                            // popup. The other API calls follow the same pattern.
                            Crashes.TrackError(ex, await SendDataToAppCenter());
                            PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                            await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

                        }
                        finally
                        {
                            UserDialogs.Instance.HideLoading();

                            // Navigates away only when the PUT returned a response. After an
                            // exception, the page stays open with the no-connection popup.
                            if (PutResponse != null)
                            {
                                // Must run while this page is still on top, because
                                // RemovePageInStack inspects the page just below the current one.
                                RemovePageInStack();
                                await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportEditedSuccess, AppResources.Ok);
                                await Shell.Current.GoToAsync("..");
                            }
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoChanges, AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Copies the form into EditedReport. It reads TitleTxt, ReasonTypeSelected,
        /// SelectedCompany and SelectedCurrency, so DisplayInfo must have set them.
        /// </summary>
        void ApplyChanges()
        {
            // The full list of included IDs is sent, not a difference, so an empty list removes
            // all expenses from the report.
            EditedReport.ExpenseIdList = new List<int>();
            if (IncludedExpensesList.Count > 0)
            {
                foreach (ExpenseListITEM exp in IncludedExpensesList)
                {
                    EditedReport.ExpenseIdList.Add(exp.ID);
                }
            }
            // Only the name that is sent is trimmed; TitleTxt itself keeps any spaces.
            EditedReport.Name = TitleTxt.Trim();
            EditedReport.ReasonId = ReasonTypeSelected.Id;
            EditedReport.CompanyId = SelectedCompany.Id;
            EditedReport.Advances = Advance;
            // The server format is yyyy-MM-dd. The modification stamp uses the invariant culture
            // so it does not depend on the device's locale.
            EditedReport.StartDate = FromDate.ToString("yyyy-MM-dd");
            EditedReport.EndDate = ToDate.ToString("yyyy-MM-dd");
            EditedReport.CurrencyId = SelectedCurrency.Id;
            EditedReport.Remarks = Remarks;
            // The stamp is local device time to the minute, formatted in the invariant culture.
            // ModifierId takes UserID.
            EditedReport.ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            EditedReport.ModifierId = UserID;
        }
        /// <summary>
        /// Shared by saving, sending and the back button. Advance has already been rounded to 2
        /// decimals by its setter when it is compared, and Report.Remarks must not be null for its
        /// Equals call.
        /// </summary>
        public bool CheckChanges()
        {
            // Dates are compared against the stored yyyy-MM-dd strings parsed back to DateTime.
            // Any differing field, or any change to the expense list, counts as a change.
            if (!TitleTxt.Equals(Report.Name) || (Advance != Report.Advances)
                || (SelectedCompany.Id != Report.Company.Id) || (ToDate != DateTime.ParseExact(Report.EndDate, "yyyy-MM-dd", null))
                || (FromDate != DateTime.ParseExact(Report.StartDate, "yyyy-MM-dd", null))
                || !Report.Remarks.Equals(Remarks) || CheckExpensesListChanged() || ReasonTypeSelected.Id != Report.Reason.Id)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// For example, with saved expenses 5 and 7 and an included list holding only 7, expense 5
        /// is missing and the result is true. The same set of expenses in a different order gives
        /// false.
        /// </summary>
        public bool CheckExpensesListChanged()
        {
            bool haveChanges = false;
            // Included expenses that come from the unlinked list are new to the report.
            // Report.Expenses holds the saved ones, and any of them missing from the included list
            // is a removal.
            if (ExpensesWithoutLinkedReport.Count > 0)//ve se as despesas excluidas, sem report ligado a ela, foram incluidas
            {
                // Swipes move the same item objects between the lists, so Contains finds an
                // unlinked expense that was added.
                foreach (ExpenseListITEM exp in IncludedExpensesList)
                {
                    if (ExpensesWithoutLinkedReport.Contains(exp))
                    {
                        haveChanges = true; break;

                    }
                }
            }
            if (Report.Expenses != null)//ve se as despesas no relatorio nao estão na lista atualizada
            {
                foreach (var expense in Report.Expenses)
                {
                    if (IncludedExpensesList.SingleOrDefault(x => x.ID == expense.Id) == null)
                    {
                        haveChanges = true; break;
                    }

                }
            }
            return haveChanges;
        }
        /// <summary>
        /// Checks both conditions without stopping at the first, so ErrorTitle is set even when the
        /// dates are also wrong. The alerts are not awaited, and the result is returned at once.
        /// </summary>
        public bool ValidRequirements()
        {
            ErrorTitle = false;
            bool valid = true;
            if (DisplayErrorDates)
            {
                _ = Application.Current.MainPage.DisplayAlert("", AppResources.ContinueWithErrors, AppResources.Ok);
                valid = false;
            }
            if (string.IsNullOrWhiteSpace(TitleTxt))
            {
                _ = Application.Current.MainPage.DisplayAlert("", AppResources.ContinueWithErrors, AppResources.Ok);
                ErrorTitle = true;
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// The prompt depends on whether any expense is still included. If so, it warns and offers
        /// Remove or Cancel; otherwise it asks Yes or No. Confirming runs DeleteReport either way.
        /// </summary>
        void PerformDeleteButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = IncludedExpensesList.Count > 0 ? AppResources.Warning_ReportIncludedExpenses : AppResources.WantRemoveReport,
                OkText = IncludedExpensesList.Count > 0 ? AppResources.Remove : AppResources.Yes,
                CancelText = IncludedExpensesList.Count > 0 ? AppResources.Cancel : AppResources.No,
                Title = IncludedExpensesList.Count > 0 ? AppResources.Alert : AppResources.Delete,
                OnAction = (confirmed) => { if (confirmed) DeleteReport(); },
            });
        }
        async void DeleteReport()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Deleting);
            var success = false; //Vai ser true se apagar o relatório e os dados enviados nos posts.

            try
            {

                // When the user removed every expense before deleting, the report is first saved
                // with an empty expense list, using its stored values, so those expenses are
                // detached. If that PUT returns null, the delete is not attempted.
                if (IncludedExpensesList.Count == 0 && Report.Expenses != null && Report.Expenses.Count > 0)//remover as Expeneses que tinha incluidas no relatorio. PUT para remover os gastos do relatório.
                {
                    // Built from Report's stored values instead of the form, so unsaved edits are
                    // not sent with this PUT.
                    EditReportModel editReportModel = new EditReportModel
                    {
                        ExpenseIdList = new List<int>(),
                        Name = Report.Name,
                        ReasonId = Report.Reason.Id,
                        CompanyId = Report.Company.Id,
                        Advances = Report.Advances,
                        StartDate = Report.StartDate,
                        EndDate = Report.EndDate,
                        CurrencyId = Report.Currency.Id,
                        Remarks = Report.Remarks,
                        ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                        ModifierId = UserID
                    };

                    GenericResponse editResponse = await api.EditReport(editReportModel, Report.Id);
                    if (editResponse == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        return;
                    }
                }


                // Runs before the delete request, so the search page below is removed even if the
                // delete then fails.
                RemovePageInStack();
                // success keeps its false value when this call or the PUT above throws, so the
                // finally block does not navigate back.
                success = await api.DeleteReport(Report.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                // Navigates back only when the delete call returned true; after a failure the page
                // stays open.
                if (success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportDeletedSuccess, AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }
            }
        }
        #endregion


        /// <summary>
        /// Runs on every appearance of the page. The report is read from storage only while it is
        /// not yet in memory.
        /// </summary>
        public async void OnAppearing()
        {
            // The impersonation flag and name come from Preferences and feed the header text.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            WalletPopUp = false;
            if (Report == null)
                await DeserializeReport();

            // The first appearance loads the catalogs, companies and budgets. Later ones, such as
            // returning from another page, only reload this report's expenses.
            if (CompanyResponse == null || ExpenseCategories == null || ExpenseTypes == null || ReasonTypesResponse == null || MealBudgetsResponse == null)
            {
                Ready = false;
                await GetUserID();
                await GetIDEmployee();
                await LoadInfo();
            }
            else
            {
                await ReloadExpensesOfReport();
            }
        }

        /// <summary>
        /// Reads the report JSON stored under a fixed key. An empty value or an exception counts as
        /// an error, which alerts the user, hides any loading indicator and navigates back.
        /// </summary>
        async Task DeserializeReport()
        {
            bool error = false;
            try
            {
                string jsonReport = await SecureStorage.GetAsync("jsonReport_ToEditReport");
                if (!string.IsNullOrEmpty(jsonReport))
                {
                    Report = JsonConvert.DeserializeObject<ReportModel>(jsonReport);
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                if (!error)
                {
                    // The key is removed after a successful read, so the report can be loaded only
                    // once. Report is therefore kept in memory and reused on later appearances.
                    SecureStorage.Remove("jsonReport_ToEditReport");
                    // StartDate and EndDate must be yyyy-MM-dd strings, because ParseExact runs
                    // here in the finally block, outside the try. FromDate is set first and ToDate
                    // second, so the range comparison runs on the second assignment.
                    Title = Report.Code;
                    FromDate = DateTime.ParseExact(Report.StartDate, "yyyy-MM-dd", null);
                    ToDate = DateTime.ParseExact(Report.EndDate, "yyyy-MM-dd", null);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Major Failure, please try again in a moment or contact support! 'support@company.example'", AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
            }
        }
        /// <summary>
        /// Fetches the five catalogs one after another. An exception stops at the failing call and
        /// leaves the later ones null, so the finally block then navigates back instead of filling
        /// the form.
        /// </summary>
        async Task LoadInfo()
        {
            try
            {
                ExpenseCategories = await api.GetEnumerated(88); //88 IT Catalogs enumerated id of Expense categories
                ExpenseTypes = await api.GetEnumerated((int)EnumeratedID.ExpenseTypes); //85 IT Catalogs enumerated id of ExpenseTypes
                ReasonTypesResponse = await api.GetEnumerated(104); // 104 IT Catalogs enumerated id of Expense reasons list
                CompanyResponse = await api.CompaniesInfo();
                MealBudgetsResponse = await api.GetMealBudget();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

            }
            finally
            {
                if (CompanyResponse != null && ExpenseCategories != null && ExpenseTypes != null && ReasonTypesResponse != null && MealBudgetsResponse != null)
                {
                    // Must run before any name lookup, because ReasonTypesList and the type and
                    // category names index NameI18N by TwoLetterISO.
                    Get2LettersISO();
                    // Only entries with IsCompany equal to 1 go into CompanysList, each with
                    // CountryISO2 prefixed by flag_, as the currency image is in DisplayInfo.
                    // DisplayInfo later selects the report's company from this list with Single.
                    foreach (var item in CompanyResponse.Companies)
                    {
                        if (item.IsCompany == 1)    // 1 true 0 false
                        {
                            CompanysList.Add(new CompaniesItem
                            {
                                Abbreviation = item.Abbreviation,
                                Id = item.Id,
                                CountryISO2 = "flag_" + item.CountryISO2
                            });
                        }
                    }
                    await DisplayInfo();
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Fills the form from Report and rebuilds IncludedExpensesList from Report.Expenses. It
        /// runs on the first load and after every reload, so the form then shows the stored values
        /// again.
        /// </summary>
        public async Task DisplayInfo()
        {
            try
            {
                if (ReasonTypesList == null)
                    LoadReasonTypesList();

                if (Report != null)
                {
                    // Single throws if the report's reason or company is not in the loaded lists.
                    // The catch then shows an error and navigates back.
                    ReasonTypeSelected = ReasonTypesList.Single(r => r.Id == Report.Reason.Id);

                    SelectedCompany = CompanysList.Single(x => x.Id == Report.Company.Id);
                    TitleTxt = Report.Name;
                    // Code and Name both take Report.Currency.Name. Code is the value that the
                    // conversion and rate lookups compare.
                    SelectedCurrency = new CurrencyItem { Code = Report.Currency.Name, Image = "flag_" + Report.Currency.Name, Id = Report.Currency.Id, Name = Report.Currency.Name, Symbol = Report.Currency.Symbol };
                    Advance = Report.Advances;
                    Suffix = SelectedCurrency.Symbol;
                    Remarks = Report.Remarks;
                    StatusName = Report.StatusName;
                    StatusColor = Report.HtmlStatusColor;

                    IncludedExpensesList = new ObservableCollection<ExpenseListITEM>();

                    if (Report.Expenses != null)
                    {
                        // Newest first, by the date and time combined.
                        foreach (var expenseClassInReport in Report.Expenses.OrderByDescending(exp => DateTime.ParseExact(exp.Date + " " + exp.Time, "yyyy-MM-dd HH:mm:ss", null)).ToList())
                        {
                            // Each expense counts its amount plus its tip; for example, 12.5 with
                            // a tip of 2 gives 14.5.
                            var total = expenseClassInReport.Amount + expenseClassInReport.Tip;
                            // NumberAttendees caps the badge at "+9" for ten or more employee
                            // attendees, and HaveAttendees is true from one attendee.
                            IncludedExpensesList.Add(new ExpenseListITEM
                            {
                                ID = expenseClassInReport.Id,
                                Date = DateTime.ParseExact(expenseClassInReport.Date, "yyyy-MM-dd", null).ToShortDateString(),
                                OriginalDate = expenseClassInReport.Date,
                                Summary = expenseClassInReport.Summary,
                                TypeID = expenseClassInReport.Type.Id,
                                Tot_Amount = ConvertIsDecimalOrNot(total),
                                TypeName = ReturnExpenseTypeName(expenseClassInReport.Type.Id),
                                Symbol = Report.Currency.Symbol,
                                PaymentImage = ReturnPaymentMethod(expenseClassInReport.PaymentMethod.Id),
                                PaymentIdType = expenseClassInReport.PaymentMethod.Id,
                                HtmlColor = ReturnHTMLColor(expenseClassInReport.Category.Id),
                                ImageName = ReturnExpenseCategoryImage(expenseClassInReport.Category.Id),
                                IsRemoved = false,
                                IDCurr = Report.Currency.Id,
                                IDCategory = expenseClassInReport.Category.Id,
                                TotalAmountDouble = total,
                                HaveAttach = expenseClassInReport.Attachment,
                                Attendees = expenseClassInReport.Attendees,
                                NumberAttendees = expenseClassInReport.Attendees.EmployeeCount > 9 ? "+9" : expenseClassInReport.Attendees.EmployeeCount.ToString(),
                                HaveAttendees = expenseClassInReport.Attendees.EmployeeCount > 0
                            });
                        }
                    }
                    // GetTotalExpense also recalculates the balance, now that the included list
                    // has been rebuilt.
                    NumberOfExpenses = IncludedExpensesList.Count;
                    GetTotalExpense();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Runs even when loading failed, once a company is selected, so the budget state
                // is refreshed before Ready is set.
                if (SelectedCompany != null)
                    await LoadDailyBudget();
                // HeadIconImage and Ready are set in the finally block, so they are set even after
                // an error.
                HeadIconImage = "sendReport.png";
                await Task.Delay(100);
                Ready = true;
            }
        }

        /// <summary>
        /// Picks the meal budget for the selected company and for the employee profile given by the
        /// job code. It converts the daily amount into the report currency when needed, then runs
        /// both budget checks.
        /// </summary>
        async Task LoadDailyBudget()
        {
            if (MealBudgetsResponse.MealBudgets != null && MealBudgetsResponse.MealBudgets.Count > 0)
            {
                BudgetPerEmployee = new List<MealBudget>();
                string jobCode = await GetJobCode();
                bool isFormulation = false;
                // The first three characters of the job code decide the budget profile. The code
                // must therefore have at least three characters when it is not empty.
                List<string> formulationJobCodes = new List<string> { "JD0", "JD1", "JD2" };
                if (!string.IsNullOrEmpty(jobCode) && formulationJobCodes.Contains(jobCode.Substring(0, 3)))
                {
                    isFormulation = true;
                }
                foreach (var budget in MealBudgetsResponse.MealBudgets)
                {
                    // Budgets are matched by company abbreviation, not by company Id.
                    if (budget.Company.Equals(SelectedCompany.Abbreviation))
                    {
                        // For example, a job code starting with JD2 keeps the budgets with profile
                        // 1626 for the selected company. Any other code, or no code, keeps profile
                        // 1625.
                        if (isFormulation && budget.EmployeeProfile.Id == 1626) // Formulador
                        {
                            BudgetPerEmployee.Add(budget);
                        }
                        else if (!isFormulation && budget.EmployeeProfile.Id == 1625) // NÃO formulador
                        {
                            BudgetPerEmployee.Add(budget);
                        }
                    }
                }
                // With no budget for this company and profile, DailyBudgetError is set and every
                // budget check and popup shows an error instead.
                if (BudgetPerEmployee.Count == 0)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NoInfoBudgetMeals, AppResources.Ok);
                    DailyBudgetError = true;
                }
                else
                {
                    // Only the first matching budget is used from here on.
                    if (BudgetPerEmployee[0].Currency.Id != SelectedCurrency.Id)
                    {
                        // Only FromDate's rate is requested, so the budget uses a single rate for
                        // the whole report. These rates are kept apart from CurrencyConversions,
                        // which the conversion command reuses while it is not null.
                        var budgetConversions = await api.GetCurrenciesConversions(FromDate, FromDate); //Buscar sempre a mais actual
                        // Matches the rate on the date string in yyyy-MM-dd form plus the currency
                        // pair. If no rate matches, the budget stays in its own currency.
                        CurrenciesRate currency = budgetConversions.CurrenciesRate.SingleOrDefault(x => x.ConversionDate.Equals(FromDate.ToString("yyyy-MM-dd")) && x.CurrencyFrom.Equals(BudgetPerEmployee[0].Currency.Name) && x.CurrencyTo.Equals(SelectedCurrency.Code));
                        if (currency != null)
                        {
                            // Converts the budget into the report currency and rounds to a whole
                            // number, since DailyAmount and MaxBudget are integers. For example,
                            // 25 at a rate of 1.08 gives 27.
                            BudgetPerEmployee[0].DailyAmount = (int)System.Math.Round(BudgetPerEmployee[0].DailyAmount * currency.ConversionRate);
                            BudgetPerEmployee[0].Currency.Name = currency.CurrencyTo;
                        }
                    }
                    // Set after the conversion, so the limit is in the report currency.
                    MaxBudget = BudgetPerEmployee[0].DailyAmount;
                    ColorizerDailyBudget = new CustomColorizerDailyBudget(MaxBudget);
                    await CheckDailyBudgetWarning();
                    await CheckWeekBudgetWarning();
                }
            }
        }
        /// <summary>
        /// Reads the first enumerated list of the reason catalog. Get2LettersISO must have set
        /// TwoLetterISO first, because NameI18N is indexed by it.
        /// </summary>
        public void LoadReasonTypesList()
        {
            ReasonTypesList = new List<EnumeratedItem>();
            foreach (var reason in ReasonTypesResponse.Enumerated[0].Values)
            {
                if (reason.InUse)
                {
                    ReasonTypesList.Add(new EnumeratedItem
                    {
                        Id = reason.Id,
                        Namel18N = reason.NameI18N[TwoLetterISO]
                    });
                }
            }
        }
        void Get2LettersISO()
        {
            // The language comes from the app's current culture; for example, a Portuguese culture
            // gives "pt".
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            // Only the first expense type's translations are checked. Other catalogs are assumed
            // to have the same languages, and English is the fallback.
            if (!ExpenseTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
        /// <summary>
        /// Returns an empty string when SecureStorage throws, after showing an alert. A missing key
        /// makes GetAsync return null, which LoadDailyBudget's IsNullOrEmpty check also covers.
        /// </summary>
        protected async Task<string> GetJobCode()
        {
            string jobCode = "";
            try
            {
                jobCode = await SecureStorage.GetAsync("JobCode");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            return jobCode;
        }
        /// <summary>
        /// Only Report.Expenses is taken from the reloaded report, and its other fields keep the
        /// values read from storage. DisplayInfo then rebuilds the form from Report.
        /// </summary>
        async Task ReloadExpensesOfReport()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // Reports are searched with the report's own creation date as both start and end,
                // then narrowed by Id.
                ReportReloaded = await api.GetReports(IDEmployee, Report.CreationDate, Report.CreationDate);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

            }
            finally
            {
                if (ReportReloaded != null)
                {
                    if (ReportReloaded.ExpenseReports != null && ReportReloaded.ExpenseReports.Count > 0)
                    {
                        var thisReport = ReportReloaded.ExpenseReports.Where(r => r.Id == Report.Id).FirstOrDefault();
                        if (thisReport != null)
                        {
                            // Replacing Report.Expenses also moves the baseline of
                            // CheckExpensesListChanged to the server's current list.
                            Report.Expenses = thisReport.Expenses;
                            await DisplayInfo();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error re-loading expenses of report, please contact support.", AppResources.Ok);
                            await Shell.Current.GoToAsync("..");
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error re-loading expenses of report, please contact support.", AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }

                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// With no unsaved changes, the send page opens directly; otherwise the user is asked to
        /// save first.
        /// </summary>
        void PerformSendReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Unsaved changes must be saved first. The send page is opened only after the PUT has
            // returned a response.
            if (CheckChanges())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.ApplyChangesReportAndContiue,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Alert,
                    OnAction = async (confirmed) => { if (confirmed) await SaveAndContinue(); },
                });
            }
            else
            {
                OpenSendReportsPage();
            }
        }
        /// <summary>
        /// Same steps as PerformSaveButton without the change check, which PerformSendReport has
        /// already made. On success it opens the send page instead of going back.
        /// </summary>
        async Task SaveAndContinue()
        {
            if (VerifyStatus() && ValidRequirements())
            {
                UserDialogs.Instance.ShowLoading(AppResources.Editing);
                ApplyChanges();
                PutResponse = null;

                try
                {
                    PutResponse = await api.EditReport(EditedReport, Report.Id);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

                }
                finally
                {
                    UserDialogs.Instance.HideLoading();

                    if (PutResponse != null)
                    {
                        OpenSendReportsPage();
                    }
                }

            }
        }
        /// <summary>
        /// Passes the report id, currency name, date range and company abbreviation to the send
        /// page as JSON in the route query, with the serialized company list beside it. The search
        /// page is removed first, while this page is still on top of the stack.
        /// </summary>
        async void OpenSendReportsPage()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);
            RemovePageInStack();

            PassBodyToFinishReport bodyObject = new PassBodyToFinishReport
            {
                ID = Report.Id,
                CurrencyName = SelectedCurrency.Name,
                FromDate = FromDate,
                ToDate = ToDate,
                Company = SelectedCompany.Abbreviation
            };

            string bodyToFinishReport = Newtonsoft.Json.JsonConvert.SerializeObject(bodyObject);
            // Only the body passes through ReplaceSpecialCharactersToSerialize before both JSON
            // strings are put into the route query.
            bodyToFinishReport = ReplaceSpecialCharactersToSerialize(bodyToFinishReport);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(CompanysList);
            await Shell.Current.GoToAsync($"SendReportPage?CompaniesJson={json}&BodyToFinishJson={bodyToFinishReport}");

        }
        /// <summary>
        /// The alert is not awaited; the result is returned at once, and the callers stop when it
        /// is false.
        /// </summary>
        bool VerifyStatus()
        {
            bool goFoward = false;
            // Only these two status IDs allow saving or sending. Any other status shows an
            // information alert and stops.
            if (Report.Status.Id == 21 || Report.Status.Id == 39)
            {
                goFoward = true;
            }
            else
            {
                _ = Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.StatusInvalid_Report, AppResources.Ok);
            }
            return goFoward;
        }

        /// <summary>
        /// Asks for confirmation only when CheckChanges finds differences. Confirming leaves
        /// without saving.
        /// </summary>
        public async void PerformBackButtonPressed()
        {
            if (CheckChanges())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.UnsavedData,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Alert,
                    OnAction = async (confirmed) => { if (confirmed) await Shell.Current.GoToAsync(".."); },
                });
            }
            else
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Toggles the converted figures, so a tap while they are shown hides them. Showing is
        /// refused while the dates are invalid, and skipped with a message when the report already
        /// uses the preferred currency.
        /// </summary>
        async void PerformConversionCommand()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            if (ConversionIsVisible)
            {
                ConversionIsVisible = false;
            }
            else
            {
                if (!DisplayErrorDates)
                {
                    // No conversion is needed when the report currency already equals the
                    // preferred currency, which defaults to EUR.
                    if (Preferences.Get("PrefCurrency", "EUR").Equals(SelectedCurrency.Code))
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ConversionNoNeed, AppResources.Ok);
                        return;
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        // Rates are fetched once for FromDate..ToDate and reused. The date setters
                        // clear CurrencyConversions so that changing the range forces a new fetch.
                        if (CurrencyConversions == null)
                        {
                            try
                            {
                                CurrencyConversions = await api.GetCurrenciesConversions(FromDate, ToDate);
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex, await SendDataToAppCenter());
                                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

                            }
                            finally
                            {
                                if (CurrencyConversions != null)
                                {
                                    ConverterToPrefCurrency();
                                }
                            }
                        }
                        else
                        {
                            ConverterToPrefCurrency();
                        }
                    };
                    // Hides the loading indicator shown above. ConverterToPrefCurrency is not
                    // awaited, so its error alert may appear after this.
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Fills the three converted strings in the preferred currency. Advance and balance use
        /// FromDate's rate, and the expense total is converted expense by expense at the rate of
        /// each expense's date.
        /// </summary>
        public async void ConverterToPrefCurrency()
        {
            string currency;
            try
            {
                currency = Preferences.Get("PrefCurrency", "EUR");
                // Rates are matched on a yyyy-MM-dd ConversionDate string and the exact pair of
                // currency codes. If that pair appears twice for the date, SingleOrDefault throws
                // into the catch.
                CurrenciesRate rate = CurrencyConversions.CurrenciesRate.SingleOrDefault(x => x.ConversionDate.Equals(FromDate.ToString("yyyy-MM-dd")) && x.CurrencyFrom.Equals(SelectedCurrency.Code) && x.CurrencyTo.Equals(currency));
                if (rate != null)
                {
                    // Each converted value is rounded to 2 decimals before formatting. For
                    // example, an advance of 100 at 1.0837 gives 108.37.
                    AdvanceConverted = ConvertIsDecimalOrNot((double)System.Math.Round(Advance * rate.ConversionRate, 2)) + " " + currency;
                    BalanceConverted = ConvertIsDecimalOrNot((double)System.Math.Round(Balance * rate.ConversionRate, 2)) + " " + currency;
                    // For example, expenses of 10 and 20 with rates of 1.1 and 1.2 on their dates
                    // add 11 and 24, giving 35.
                    double total = 0;
                    foreach (var expense in IncludedExpensesList)
                    {
                        // Expenses dated today are converted with yesterday's rate; every other
                        // expense uses the rate of its own date. An expense with no matching rate
                        // adds nothing to the total.
                        if (expense.OriginalDate.Equals(DateTime.Now.ToString("yyyy-MM-dd")))//Se a despesa for de hoje vai ver a taxa do dia anterior
                        {
                            foreach (var conversion in CurrencyConversions.CurrenciesRate)
                            {
                                if ((DateTime.Now.AddDays(-1)).ToString("yyyy-MM-dd").Equals(conversion.ConversionDate) && conversion.CurrencyFrom.Equals(SelectedCurrency.Code) && conversion.CurrencyTo.Equals(currency))
                                {
                                    // Tot_Amount is parsed with the current culture, so it must
                                    // have been formatted in that same culture.
                                    double actualValue = (double)System.Math.Round(double.Parse(expense.Tot_Amount) * conversion.ConversionRate, 2);
                                    total += actualValue;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var conversion in CurrencyConversions.CurrenciesRate)
                            {
                                if (expense.OriginalDate.Equals(conversion.ConversionDate) && conversion.CurrencyFrom.Equals(SelectedCurrency.Code) && conversion.CurrencyTo.Equals(currency))
                                {
                                    double actualValue = (double)System.Math.Round(double.Parse(expense.Tot_Amount) * conversion.ConversionRate, 2);
                                    total += actualValue;
                                    break;
                                }
                            }
                        }
                    }
                    TotalExpensesConverted = ConvertIsDecimalOrNot(total) + " " + currency;

                    ConversionIsVisible = true;
                }
                else
                {
                    // Fallback when FromDate has no rate: takes the only rate for the currency
                    // pair, whatever its date. If more than one exists, SingleOrDefault throws and
                    // the catch shows the conversion error.
                    CurrenciesRate ifIsToday = CurrencyConversions.CurrenciesRate.SingleOrDefault(x => x.CurrencyFrom.Equals(SelectedCurrency.Code) && x.CurrencyTo.Equals(currency));
                    if (ifIsToday != null)
                    {
                        AdvanceConverted = ConvertIsDecimalOrNot((double)System.Math.Round(Advance * ifIsToday.ConversionRate, 2)) + " " + currency;
                        BalanceConverted = ConvertIsDecimalOrNot((double)System.Math.Round(Balance * ifIsToday.ConversionRate, 2)) + " " + currency;
                        // In this fallback the total is converted as one sum at a single rate, not
                        // per expense date.
                        TotalExpensesConverted = ConvertIsDecimalOrNot((double)System.Math.Round(TotalExpenses * ifIsToday.ConversionRate, 2)) + " " + currency;
                        ConversionIsVisible = true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.ConversionNotAvailable + " " + SelectedCurrency.Code + " " + AppResources.And + " " + currency + ".", AppResources.Ok);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Conversion error. Contact Support please.", AppResources.Ok);
            }
        }




        public async void PerformOpenExpense(int Id)
        {
        }

        /// <summary>
        /// Prepares both lists before the popup opens. It restores excluded saved expenses,
        /// refreshes the unlinked ones for the current range, writes the tab counts and selects the
        /// Included tab.
        /// </summary>
        async void PerformShowPopExpenses()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            if (!DisplayErrorDates)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(200);
                if (Report.Expenses != null)
                {
                    CheckLostedExpenses();
                }
                await LoadNotIncludedExpenses();
                IncludedText = string.Format("{0} ({1})", AppResources.Included, IncludedExpensesList.Count);
                ExcludedText = string.Format("{0} ({1})", AppResources.NotIncluded, NotIncludedExpensesList.Count);
                // PerformIncTapped also sets ExpensesToDisplay to the included list, so the popup
                // opens on that tab.
                PerformIncTapped();
                EditReport_PopUpToManageExpenses popEdit = new EditReport_PopUpToManageExpenses(this);
                await PopupNavigation.Instance.PushAsync(popEdit, true);
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.ErrorDates, AppResources.Ok);
                return;
            }
        }
        void CheckLostedExpenses()
        {
            // Expenses saved in this report have a linked report, so LoadExpensesOfUser never
            // returns them. Any that the user has excluded are put back into the not-included list
            // from Report.Expenses here.
            foreach (var registedExp in Report.Expenses.OrderByDescending(exp => DateTime.ParseExact(exp.Date + " " + exp.Time, "yyyy-MM-dd HH:mm:ss", null)).ToList())
            {
                DateTime expDate = DateTime.ParseExact(registedExp.Date, "yyyy-MM-dd", null);
                // For example, with a range from the 1st to the 10th and an expense on the 12th,
                // result2 is negative, so that expense is dropped from the candidates.
                int result = DateTime.Compare(FromDate, expDate);
                int result2 = DateTime.Compare(ToDate, expDate);
                var expense = NotIncludedExpensesList.SingleOrDefault(x => x.ID == registedExp.Id);

                // result > 0 means the expense is before FromDate, and result2 < 0 means it is
                // after ToDate.
                if (result2 < 0 || result > 0)   //Tira os gastos que estão na NotIncludedExpensesList e que a data está fora do report
                {
                    if (expense != null)
                    {
                        NotIncludedExpensesList.Remove(expense);
                    }
                }
                else
                {
                    // Adds the expense only if it is in neither list, so repeated openings of the
                    // popup do not duplicate items.
                    if (expense == null && IncludedExpensesList.SingleOrDefault(x => x.ID == registedExp.Id) == null)
                    {
                        double amount = registedExp.Amount + registedExp.Tip;
                        NotIncludedExpensesList.Add(new ExpenseListITEM
                        {
                            ID = registedExp.Id,
                            Date = DateTime.ParseExact(registedExp.Date, "yyyy-MM-dd", null).ToShortDateString(),
                            OriginalDate = registedExp.Date,
                            Summary = registedExp.Summary,
                            Tot_Amount = ConvertIsDecimalOrNot(amount),
                            TypeID = registedExp.Type.Id,
                            TypeName = ReturnExpenseTypeName(registedExp.Type.Id),
                            Symbol = Report.Currency.Symbol,
                            PaymentImage = ReturnPaymentMethod(registedExp.PaymentMethod.Id),
                            PaymentIdType = registedExp.PaymentMethod.Id,
                            HtmlColor = ReturnHTMLColor(registedExp.Category.Id),
                            ImageName = ReturnExpenseCategoryImage(registedExp.Category.Id),
                            IsRemoved = false,
                            IDCurr = Report.Currency.Id,
                            IDCategory = registedExp.Category.Id,
                            TotalAmountDouble = amount,
                            HaveAttach = registedExp.Attachment,
                            Attendees = registedExp.Attendees,
                            NumberAttendees = registedExp.Attendees.EmployeeCount > 9 ? "+9" : registedExp.Attendees.EmployeeCount.ToString(),
                            HaveAttendees = registedExp.Attendees.EmployeeCount > 0
                        });
                    }
                }
            }
        }
        async Task LoadNotIncludedExpenses()
        {
            bool success = true;
            // Expenses are fetched by start date, so a refetch is needed only on first use or when
            // FromDate has changed. A ToDate change is handled by the filtering below.
            if (AllExpenses == null || LastFromDateSearchInExpenses != FromDate)
            {
                // Removes the items of the previous fetch from the candidates first. Saved
                // expenses restored by CheckLostedExpenses are not in ExpensesWithoutLinkedReport,
                // so they stay.
                foreach (var oldExpense in ExpensesWithoutLinkedReport)
                    NotIncludedExpensesList.Remove(oldExpense);
                ExpensesWithoutLinkedReport.Clear();
                success = await LoadExpensesOfUser();
            }

            if (success && ExpensesWithoutLinkedReport.Count > 0)
            {
                foreach (var expense in ExpensesWithoutLinkedReport)
                {
                    var dateExpense = DateTime.ParseExact(expense.OriginalDate, "yyyy-MM-dd", null);
                    // For example, with a range from the 5th to the 12th and an expense on the
                    // 5th, result is 0 and result2 is positive, so the expense is kept.
                    int result = DateTime.Compare(FromDate, dateExpense);
                    int result2 = DateTime.Compare(ToDate, dateExpense);
                    // Keeps an unlinked expense only while its date is within FromDate..ToDate,
                    // both inclusive, and it is not already included. Expenses that fall out of
                    // range are removed again.
                    if (result2 >= 0 && result <= 0)
                    {
                        bool haveExpenseInList = false;
                        foreach (var expIncl in IncludedExpensesList)
                        {
                            if (expIncl.ID == expense.ID) { haveExpenseInList = true; break; }
                        }
                        if (!haveExpenseInList && !NotIncludedExpensesList.Contains(expense))
                        {
                            NotIncludedExpensesList.Add(expense);
                        }
                    }
                    else if (NotIncludedExpensesList.Contains(expense))
                    {
                        NotIncludedExpensesList.Remove(expense);
                    }
                }
            }

        }
        /// <summary>
        /// Fetches the user's expenses in the report currency from FromDate and appends the
        /// matching ones, newest first, to ExpensesWithoutLinkedReport. Returns false on an
        /// exception or when no response is held.
        /// </summary>
        public async Task<bool> LoadExpensesOfUser()
        {
            bool success = true;
            try
            {
                // This request takes the date as dd-MM-yyyy, unlike the yyyy-MM-dd used everywhere
                // else.
                AllExpenses = await api.GetExpensesOfUser(IDEmployee, SelectedCurrency.Id, FromDate.ToString("dd-MM-yyyy"));

            }
            catch (Exception ex)
            {
                // Closes the top popup, if any, before the no-connection popup is pushed.
                if (PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                Crashes.TrackError(ex, await SendDataToAppCenter());
                UserDialogs.Instance.HideLoading();
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                success = false;

            }
            finally
            {
                if (AllExpenses != null)
                {
                    LastFromDateSearchInExpenses = FromDate;
                    foreach (var expense in AllExpenses.Expenses.OrderByDescending(exp => DateTime.ParseExact(exp.Date, "yyyy-MM-dd", null)).ToList())
                    {
                        // Only expenses in the report's currency with no linked report can be
                        // offered for inclusion.
                        if (expense.Currency.Id == Report.Currency.Id && expense.LinkedReport == null)
                        {
                            double amount = expense.Amount + expense.Tip;
                            // Only attendees of type Employee are counted, because that count
                            // drives the per-person meal split. CustomerCount is always 0 here.
                            AttendeesClassInReport attendees = expense.Attendees == null ? new AttendeesClassInReport { EmployeeCount = 0, CustomerCount = 0 } : new AttendeesClassInReport { EmployeeCount = expense.Attendees.Where(a => a.Type == "Employee").Count(), CustomerCount = 0 };
                            ExpensesWithoutLinkedReport.Add(new ExpenseListITEM
                            {
                                ID = expense.Id,
                                Date = DateTime.ParseExact(expense.Date, "yyyy-MM-dd", null).ToShortDateString(),
                                OriginalDate = expense.Date,
                                Summary = expense.Summary,
                                Tot_Amount = ConvertIsDecimalOrNot(amount),
                                TypeID = expense.Type.Id,
                                TypeName = ReturnExpenseTypeName(expense.Type.Id),
                                Symbol = Report.Currency.Symbol,
                                PaymentImage = ReturnPaymentMethod(expense.PaymentMethod.Id),
                                PaymentIdType = expense.PaymentMethod.Id,
                                HtmlColor = ReturnHTMLColor(expense.Category.Id),
                                ImageName = ReturnExpenseCategoryImage(expense.Category.Id),
                                IsRemoved = false,
                                IDCurr = Report.Currency.Id,
                                IDCategory = expense.Category.Id,
                                TotalAmountDouble = amount,
                                HaveAttach = expense.Attachments != null,
                                Attendees = attendees,
                                NumberAttendees = attendees.EmployeeCount > 9 ? "+9" : attendees.EmployeeCount.ToString(),
                                HaveAttendees = attendees.EmployeeCount > 0
                            });
                        }
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }
        void PerformIncTapped()
        {
            // Selects the Included tab: styles both headers, sets the hint that a swipe removes,
            // and relabels the items.
            BottomText = AppResources.SwipesToRemove;
            IncColor = BlueCompany;
            IncFont = FontAttributes.Bold;
            TextIncColor = Color.White;
            NotIncColor = Color.White;
            NotIncFont = FontAttributes.None;
            TextNotIncColor = BlueCompany;
            if (IncludedExpensesList.Count > 0)
            {
                foreach (var item in IncludedExpensesList)
                {
                    // Items that arrive from the other list still carry that list's color and
                    // text, so they are relabelled here.
                    if (String.IsNullOrEmpty(item.SwipeColor) || !item.SwipeColor.Equals(Gray))
                    {
                        item.SwipeColor = Gray;
                        item.SwipeText = AppResources.Exclude;
                    }
                }
            }
            // Points the shown list at the same collection instance, so swipes on it are reflected
            // directly.
            ExpensesToDisplay = IncludedExpensesList;
        }
        /// <summary>
        /// Mirror of PerformIncTapped for the Not included tab. Items are marked Green with the
        /// Include text, which PerformSwipeExpense reads as a move into the report.
        /// </summary>
        void PerformNotIncTapped()
        {
            BottomText = AppResources.SwipesToInclude;
            IncColor = Color.White;
            IncFont = FontAttributes.None;
            TextIncColor = BlueCompany;
            NotIncColor = BlueCompany;
            NotIncFont = FontAttributes.Bold;
            TextNotIncColor = Color.White;

            foreach (var item in NotIncludedExpensesList)
            {
                if (String.IsNullOrEmpty(item.SwipeColor) || !item.SwipeColor.Equals(Green))
                {
                    item.SwipeText = AppResources.Include;
                    item.SwipeColor = Green;
                }
            }
            ExpensesToDisplay = NotIncludedExpensesList;
        }
        void PerformSwipeExpense(Models.ExpenseListITEM expense)
        {
            // Gray marks items currently shown as included (set by PerformIncTapped), so swiping
            // moves them out. Any other color moves them in. Inserting at index 0 puts the moved
            // item at the top of the other list.
            if (expense.SwipeColor.Equals(Gray))
            {
                IncludedExpensesList.Remove(expense);
                NotIncludedExpensesList.Insert(0, expense);
            }
            else
            {
                NotIncludedExpensesList.Remove(expense);
                IncludedExpensesList.Insert(0, expense);
            }
            // The tab labels show the live counts; NumberOfExpenses is updated only when the popup
            // closes.
            IncludedText = string.Format("{0} ({1})", AppResources.Included, IncludedExpensesList.Count);
            ExcludedText = string.Format("{0} ({1})", AppResources.NotIncluded, NotIncludedExpensesList.Count);
            // Totals and balance update at once, while the budget checks wait until the popup
            // closes, driven by HaveChangesInExpenses.
            GetTotalExpense();
            HaveChangesInExpenses = true;
        }

        public void GetTotalExpense()
        {
            // Starts from zero on each call, so repeated calls do not add up.
            TotalExpenses = 0;
            if (IncludedExpensesList.Count > 0)
            {
                foreach (var item in IncludedExpensesList)
                {
                    // Sums the displayed, already formatted amounts, so the total matches what the
                    // list shows. Tot_Amount must parse in the current culture.
                    TotalExpenses += float.Parse(item.Tot_Amount, CultureInfo.CurrentCulture);
                }
            }
            // The balance follows the total, so callers need only this method after the list
            // changes.
            GetBalance();
        }
        /// <summary>
        /// Computes the balance left from the advance and the bar fraction, then refreshes the
        /// converted figures if they are shown.
        /// </summary>
        public void GetBalance()
        {
            Balance = Advance;
            // Null on the first call from the Advance setter, before DisplayInfo creates the list.
            // In that case the balance is just the advance.
            if (IncludedExpensesList != null)
            {
                foreach (var expense in IncludedExpensesList)
                {
                    // For example, an advance of 200 with expenses of 50 and 30, where the 30 has
                    // payment method 1624, gives a balance of 150.
                    if (expense.PaymentIdType != 1624 && expense.PaymentIdType != 1714)//Não é pago pela empresa
                    {
                        Balance -= float.Parse(expense.Tot_Amount, CultureInfo.CurrentCulture);
                    }
                }
            }

            if (Balance < 0)
            {
                BalanceColor = Color.Red;
            }
            else
            {
                BalanceColor = Color.Green;
            }

            // Balance as a fraction of the advance. For example, an advance of 200 with a balance
            // of 50 gives 0.25, and the setter turns the bar red at 0.2 or below. Because the
            // balance is computed from the advance minus expenses, the value can be negative when
            // expenses exceed the advance.
            ProgressBarOfBalance = (Balance * 100 / Advance) / 100;
            // Keeps the converted figures in step with the new balance.
            if (ConversionIsVisible)
            {
                ConverterToPrefCurrency();
            }
        }

        /// <summary>
        /// Closes the expense popup, then settles what the swipes left behind: the count, the date
        /// error and, if anything moved, the budgets.
        /// </summary>
        public async void PerformClosePopExpenses()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            NumberOfExpenses = IncludedExpensesList.Count;
            await PopupNavigation.Instance.PopAsync(true);
            try
            {
                // The date error is cleared only when both ends pass. Either check on its own
                // re-raises the error and shows an alert.
                if (DisplayErrorDates && CheckDatesInCurrentExpensesList(1) && CheckDatesInCurrentExpensesList(0))
                {
                    DisplayErrorDates = false;
                }
                // The budgets are recomputed only after swipes, not on every close.
                if (HaveChangesInExpenses)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);
                    await CheckDailyBudgetWarning();
                    await CheckWeekBudgetWarning();
                    HaveChangesInExpenses = false;
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }
        /// <summary>
        /// Checks the included expenses against one end of the range, 0 for FromDate and 1 for
        /// ToDate. An empty list passes. A failure sets DisplayErrorDates and shows an alert, but a
        /// pass never clears it, so the callers clear it only when both ends pass.
        /// </summary>
        public bool CheckDatesInCurrentExpensesList(int typeDate) //typeDate 0 => FromDate    1 => ToDate
        {
            bool isValid = true;
            if (IncludedExpensesList.Count > 0)
            {
                if (typeDate == 0)
                {
                    foreach (var expense in IncludedExpensesList)
                    {
                        // A positive comparison means FromDate is after the expense date. The
                        // first offending expense sets the error, shows an alert and stops the
                        // loop.
                        if (DateTime.Compare(FromDate, DateTime.ParseExact(expense.OriginalDate, "yyyy-MM-dd", null)) > 0)
                        {
                            DisplayErrorDates = true;
                            ErrorDates = AppResources.InvalidDate_Lower;
                            isValid = false;
                            _ = Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.InvalidDate_FixError, AppResources.Ok);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var expense in IncludedExpensesList)
                    {
                        // A negative comparison means ToDate is before the expense date.
                        if (DateTime.Compare(ToDate, DateTime.ParseExact(expense.OriginalDate, "yyyy-MM-dd", null)) < 0)
                        {
                            DisplayErrorDates = true;
                            ErrorDates = AppResources.InvalidDate_Higher;
                            isValid = false;
                            _ = Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.InvalidDate_FixError, AppResources.Ok);
                            break;
                        }
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Rebuilds DaysControlBudget and the daily warning from the included meal expenses. With
        /// no included expenses nothing is rebuilt, and the warning flag stays cleared.
        /// </summary>
        async Task CheckDailyBudgetWarning()
        {
            if (!DailyBudgetError)
            {
                List<string> daysWithOverDailyLimit = new List<string>();
                try
                {
                    if (HaveDaysOverLimitBudget)
                        HaveDaysOverLimitBudget = false;

                    if (IncludedExpensesList.Count > 0)
                    {
                        DaysControlBudget.Clear();
                        // Grouping is by the yyyy-MM-dd date string, one row per day that has meal
                        // expenses.
                        var groupedExpenses = IncludedExpensesList.Where(e => e.IDCategory == 1563) // 1563 Meals
                            .GroupBy(e => e.OriginalDate)
                            .Select(g => new { DateExpenses = g.Key, Expenses = g.ToList() });

                        // The currency symbol of the first included expense is used for every row.
                        string Symbol = IncludedExpensesList[0].Symbol;
                        // DailyAmount is a whole number; the comparisons below mix it with float
                        // totals.
                        var DailyBudget = BudgetPerEmployee[0].DailyAmount;
                        string Budget = ConvertIsDecimalOrNot(BudgetPerEmployee[0].DailyAmount) + Symbol;

                        foreach (var day in groupedExpenses)
                        {
                            float totalExpenses = 0;
                            foreach (var exp in day.Expenses)
                            {
                                // Each expense is split evenly between the employee and the
                                // employee attendees. For example, 60 with 2 attendees counts as
                                // 20 against the budget.
                                totalExpenses += (float)exp.TotalAmountDouble / (1 + exp.Attendees.EmployeeCount);
                            }
                            // For example, a budget of 25 with 30 counted gives -5, which is shown
                            // in red and is over the limit.
                            float balance = DailyBudget - totalExpenses;
                            DaysControlBudget.Add(new DayControlBudget
                            {
                                Date = DateTime.ParseExact(day.DateExpenses, "yyyy-MM-dd", null).ToShortDateString(),
                                OriginalDate = DateTime.ParseExact(day.DateExpenses, "yyyy-MM-dd", null),
                                Budget = Budget,
                                TotalExpenses_string = ConvertIsDecimalOrNot(totalExpenses) + Symbol,
                                TotalExpenses_float = totalExpenses,
                                Balance_string = ConvertIsDecimalOrNot(balance) + Symbol,
                                Balance_float = balance,
                                BalanceColor = ReturnColorGreenOrRed(balance)
                            });

                            // The test is strictly greater, so spending exactly the budget is not
                            // over the limit.
                            if (totalExpenses > DailyBudget)
                            {
                                daysWithOverDailyLimit.Add(day.DateExpenses);
                            }
                        }
                    }
                    if (daysWithOverDailyLimit.Count > 0)
                    {
                        HaveDaysOverLimitBudget = true;

                        // One day gives a single sentence with that date, and several give a list.
                        // The dates are the raw yyyy-MM-dd strings used for grouping.
                        if (daysWithOverDailyLimit.Count == 1)
                        {
                            WarningDaysOverLimitBudget = AppResources.BudgetWarnings_ExceededDailyLimitOf + " " +
                                ConvertIsDecimalOrNot(BudgetPerEmployee[0].DailyAmount) + IncludedExpensesList[0].Symbol + " " +
                                AppResources.BudgetWarnings_OnThe + " " + daysWithOverDailyLimit[0] + ".";

                        }
                        else
                        {
                            var warning = AppResources.BudgetWarnings_ExceededDailyLimitOf + " " +
                                ConvertIsDecimalOrNot(BudgetPerEmployee[0].DailyAmount) + IncludedExpensesList[0].Symbol + " " +
                                AppResources.BudgetWarnings_OnTheFollowingDates;

                            foreach (var str in daysWithOverDailyLimit)
                            {
                                warning = warning + " " + str + ",";
                            }
                            if (!string.IsNullOrEmpty(warning))
                            {
                                // Removes the trailing comma left by the loop. For example, "
                                // 01/02, 03/02," becomes " 01/02, 03/02".
                                WarningDaysOverLimitBudget = warning.Remove(warning.Length - 1);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Crashes.TrackError(e, await SendDataToAppCenter());
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
                finally
                {
                    await Task.Delay(50);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoAboutDailyBudget, AppResources.Ok);
            }
        }
        /// <summary>
        /// Groups the included meal expenses by week number and compares each week's per-person
        /// total with that week's budget from GetBudgetPerWeek. Weeks without meals get no row.
        /// </summary>
        async Task CheckWeekBudgetWarning()
        {
            if (!DailyBudgetError)
            {
                try
                {
                    if (HaveWeeksOverLimitBudget)
                        HaveWeeksOverLimitBudget = false;

                    if (IncludedExpensesList.Count > 0)
                    {
                        WeeksControlBudget.Clear();

                        // Week numbers come from the invariant calendar with FirstFullWeek and
                        // Monday, so the days before the first full Monday-based week of January
                        // count in the last week of the previous year.
                        Calendar calendar = CultureInfo.InvariantCulture.Calendar;

                        var dictWeekBudget = await GetBudgetPerWeek(FromDate, ToDate);

                        var groupedExpenses = IncludedExpensesList.Where(e => e.IDCategory == 1563) //1563 Meals
                                          .GroupBy(e => calendar.GetWeekOfYear(DateTime.ParseExact(e.OriginalDate, "yyyy-MM-dd", null), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday))
                                           .Select(g => new { WeekNumber = g.Key, Expenses = g.ToList() });

                        var WeeksWithOverLimit = new List<int>();
                        var Symbol = IncludedExpensesList[0].Symbol;


                        foreach (var week in groupedExpenses)
                        {
                            float totalExpenses = 0;
                            foreach (var exp in week.Expenses)
                            {
                                // Same per-person split as the daily check. For example, 90 with 2
                                // employee attendees counts as 30 for the week.
                                totalExpenses += (float)exp.TotalAmountDouble / (1 + exp.Attendees.EmployeeCount);
                            }
                            // Every meal expense must fall inside FromDate..ToDate, otherwise its
                            // week has no key here and the lookup throws into the catch below.
                            float balance = dictWeekBudget[week.WeekNumber] - totalExpenses;
                            WeeksControlBudget.Add(new WeekControlBudget
                            {
                                WeekNumber = week.WeekNumber,
                                WeekNumberString = string.Format("W{0}", week.WeekNumber),
                                WeekBudget_string = string.Format("{0}{1}", dictWeekBudget[week.WeekNumber], Symbol),
                                WeekBudget_float = dictWeekBudget[week.WeekNumber],
                                WeekTotalExpenses_string = ConvertIsDecimalOrNot(totalExpenses) + Symbol,
                                WeekTotalExpenses_float = totalExpenses,
                                WeekBalance_string = ConvertIsDecimalOrNot(balance) + Symbol,
                                WeekBalance_float = balance,
                                BalanceColor = ReturnColorGreenOrRed(balance)
                            });
                            // The test is strictly less, so a week spent exactly at its budget is
                            // not over the limit.
                            if (dictWeekBudget[week.WeekNumber] < totalExpenses)
                            {
                                WeeksWithOverLimit.Add(week.WeekNumber);
                            }
                        }

                        if (WeeksWithOverLimit.Count > 0)
                        {
                            HaveWeeksOverLimitBudget = true;

                            // One week gives a single sentence, and several give one line per week
                            // with its limit.
                            if (WeeksWithOverLimit.Count == 1)
                            {
                                var week = WeeksWithOverLimit.FirstOrDefault();
                                WarningWeeksOverLimitBudget = string.Format("{0} {1}{2} {3} {4}.",
                                    AppResources.BudgetWarnings_ExceedWeekLimitOf, ConvertIsDecimalOrNot(dictWeekBudget[week]), Symbol,
                                        AppResources.BudgetWarnings_InTheWeek, week);

                            }
                            else
                            {
                                WarningWeeksOverLimitBudget = AppResources.BudgetWarnings_ExceedWeeksLimitsInFollowingWeeks;

                                foreach (var week in WeeksWithOverLimit)
                                {
                                    WarningWeeksOverLimitBudget = WarningWeeksOverLimitBudget + string.Format("\n{0} {1} => {2}: {3}{4}",
                                        AppResources.Week, week, AppResources.Limit, ConvertIsDecimalOrNot(dictWeekBudget[week]), Symbol);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Crashes.TrackError(e, await SendDataToAppCenter());
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
                finally
                {
                    await Task.Delay(50);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoAboutDailyBudget, AppResources.Ok);
            }
        }
        /// <summary>
        /// startDate is a local copy advanced day by day, so the caller's FromDate does not change.
        /// The result maps each week number the range touches to that week's budget.
        /// </summary>
        async Task<Dictionary<int, float>> GetBudgetPerWeek(DateTime startDate, DateTime endDate)
        {
            try
            {
                Calendar calendar = CultureInfo.InvariantCulture.Calendar;
                // This week rule (FirstFullWeek, Monday) must match the one in
                // CheckWeekBudgetWarning, because the grouped week numbers are used as keys into
                // this dictionary.
                int currentWeek = calendar.GetWeekOfYear(startDate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
                Dictionary<int, float> budgetPerWeek = new Dictionary<int, float>();
                bool ended = false;

                while (!ended)
                {
                    int count = 0;
                    // Walks day by day while the week number stays the same. The inner loop ends
                    // either when a new week starts or when the range end is reached, and the
                    // latter also ends the outer loop.
                    while (calendar.GetWeekOfYear(startDate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday) == currentWeek)
                    {
                        count++;
                        // count grows before this test, so the range end day is counted once
                        // before the loop stops. For a one-day range, the only week gets a count
                        // of 1.
                        if (startDate < endDate)
                        {
                            startDate = startDate.AddDays(1);
                        }
                        else
                        {
                            ended = true;
                            break;
                        }
                    }
                    // Each week's budget is the number of days of the report range that fall in
                    // that week, times the daily amount. Both ends of the range count. For
                    // example, a Wednesday-to-next-Tuesday range with a daily amount of 20 gives 5
                    // days (100) for the first week and 2 days (40) for the second.
                    budgetPerWeek[currentWeek] = count * BudgetPerEmployee[0].DailyAmount;
                    if (!ended)
                    {
                        currentWeek = calendar.GetWeekOfYear(startDate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
                    }
                }
                return budgetPerWeek;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                return null;
            }
        }
        /// <summary>
        /// Adds a zero-spend row at the full budget for each day of FromDate..ToDate that has no
        /// meal row, so the daily view, totals and averages cover the whole range.
        /// </summary>
        async Task AddDaysWithoutMealExpenses()
        {
            try
            {
                string Symbol = IncludedExpensesList[0].Symbol;
                string Budget = ConvertIsDecimalOrNot(BudgetPerEmployee[0].DailyAmount) + Symbol;
                float DailyBudget = BudgetPerEmployee[0].DailyAmount;
                // Both ends of the range are included: the loop steps from FromDate by whole days
                // while the day is not after ToDate.
                for (DateTime day = FromDate; day <= ToDate; day = day.AddDays(1))
                {
                    // Days are matched by their short date string, so this must use the same
                    // format as the rows built in CheckDailyBudgetWarning.
                    if (!DaysControlBudget.Any(d => d.Date.Equals(day.ToShortDateString())))
                    {
                        float balance = DailyBudget;
                        DaysControlBudget.Add(new DayControlBudget
                        {
                            Date = day.ToShortDateString(),
                            OriginalDate = day,
                            Budget = Budget,
                            TotalExpenses_string = "0" + Symbol,
                            TotalExpenses_float = 0,
                            Balance_string = ConvertIsDecimalOrNot(balance) + Symbol,
                            Balance_float = balance,
                            BalanceColor = ReturnColorGreenOrRed(balance)
                        });
                    }
                }
            }
            finally
            {
                // Replaces the collection with a new one ordered by date, so the chart receives
                // the sorted days.
                DaysControlBudget = new ObservableCollection<DayControlBudget>(DaysControlBudget.OrderBy(d => d.OriginalDate));

                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Requires a budget and at least one included expense. It completes DaysControlBudget,
        /// computes the daily and weekly totals and averages, then opens the popup on the daily
        /// tab.
        /// </summary>
        async void PerformOpenPopMealBudget()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            if (!DailyBudgetError)
            {
                if (IncludedExpensesList.Count > 0)
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        string Symbol;
                        float BudgetAmount;

                        await Task.Delay(100);


                        await AddDaysWithoutMealExpenses();

                        float totalExpenses = 0;
                        float totalBalance = 0;
                        // Per-day balances are summed, so days under budget offset days over it;
                        // for example, +5 and -3 give +2.
                        foreach (var day in DaysControlBudget)
                        {
                            totalExpenses += day.TotalExpenses_float;
                            totalBalance += day.Balance_float;
                        }

                        BudgetAmount = BudgetPerEmployee[0].DailyAmount;
                        Symbol = IncludedExpensesList[0].Symbol;
                        // The total budget covers every day of the range, including days with no
                        // meals. For example, 7 days at 20 gives 140.
                        Budget_Total = ConvertIsDecimalOrNot(DaysControlBudget.Count * BudgetAmount) + Symbol;
                        Budget_TotalSpentExpenses = ConvertIsDecimalOrNot(totalExpenses) + Symbol;
                        Budget_TotalBalance = ConvertIsDecimalOrNot(totalBalance) + Symbol;
                        Budget_BalanceColor = ReturnColorGreenOrRed(totalBalance);

                        // The average is taken over all days of the range, including zero days.
                        // For example, 70 spent over 7 days gives 10.
                        ExpensesAverageValue = totalExpenses / DaysControlBudget.Count();
                        MaxBudgetText = string.Format("{0}{1}", MaxBudget, Symbol);
                        Budget_ExpensesAverage = ConvertIsDecimalOrNot(ExpensesAverageValue) + Symbol;
                        // Green when the average is at or below the daily budget; for example, a
                        // budget of 20 with an average of 10 gives +10, which is green.
                        Budget_ExpensesAVGColor = ReturnColorGreenOrRed(BudgetAmount - ExpensesAverageValue);


                        float totalWeekBudget = 0;
                        float totalWeekTotalExpenses = 0;
                        float totalWeekTotalBalance = 0;
                        foreach (var week in WeeksControlBudget)
                        {
                            totalWeekBudget += week.WeekBudget_float;
                            totalWeekTotalExpenses += week.WeekTotalExpenses_float;
                            totalWeekTotalBalance += week.WeekBalance_float;
                        }

                        // The average is taken only over weeks that have meal expenses.
                        WeeksAverageValue = totalWeekTotalExpenses / WeeksControlBudget.Count();

                        Budget_WeeksAverage = ConvertIsDecimalOrNot(WeeksAverageValue) + Symbol;
                        // These are sums of the week rows only, so weeks without meal expenses add
                        // nothing to them.
                        Budget_WeeksTotal = ConvertIsDecimalOrNot(totalWeekBudget) + Symbol;
                        Budget_TotalSpentWeeks = ConvertIsDecimalOrNot(totalWeekTotalExpenses) + Symbol;
                        Budget_TotalWeeksBalance = ConvertIsDecimalOrNot(totalWeekTotalBalance) + Symbol;
                        Budget_WeeksBalanceColor = ReturnColorGreenOrRed(totalWeekTotalBalance);
                    }
                    finally
                    {
                        // Runs even if the totals failed, so the popup always opens on the daily
                        // tab.
                        PerformDailyTabTapped();

                        await PopupNavigation.Instance.PushAsync(new Views.HRM.Expenses.Reports.EditReport_PopUpMealBudget(this), true);

                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.BudgetReport_NoIncludedExpenses, AppResources.Ok);
                    return;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoAboutDailyBudget, AppResources.Ok);
            }
        }
        void PerformDailyTabTapped()
        {
            IsDailyTabVisible = true;
            IsWeeklyTabVisible = false;
        }
        void PerformWeeklyTabTapped()
        {
            IsDailyTabVisible = false;
            IsWeeklyTabVisible = true;
        }
        /// <summary>
        /// Zero counts as green; only negative values are red.
        /// </summary>
        Color ReturnColorGreenOrRed(float value)
        {
            if (value >= 0)
            {
                return Color.Green;
            }
            return Color.Red;
        }
        private async void PerformClosePopMealBudget()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Builds both donut charts, selects the categories tab and opens the popup. The push is in
        /// the finally block, so it happens even when building the charts throws.
        /// </summary>
        async void PerformOpenPopExpensesByCategory()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                await BuildDonutCharts();
                PerformExpenseCategoriesTabTapped();

            }
            finally
            {
                EditReport_PopupExpensesByCategoryCharts popExpenses = new EditReport_PopupExpensesByCategoryCharts(this);
                await PopupNavigation.Instance.PushAsync(popExpenses, true);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Sums TotalAmountDouble per category and per type of the included expenses into chart
        /// items that carry the catalog color. With an empty list, both item lists are only
        /// cleared.
        /// </summary>
        async Task BuildDonutCharts()
        {
            try
            {
                if (ExpensesByCategry_ChartItems.Count > 0)
                    ExpensesByCategry_ChartItems.Clear();

                if (ExpensesByType_ChartItems.Count > 0)
                    ExpensesByType_ChartItems.Clear();


                if (IncludedExpensesList.Count > 0)
                {
                    foreach (var byCategory in IncludedExpensesList
                    .GroupBy(e => e.IDCategory)
                    .Select(g => new { IdCategory = g.Key, Expenses = g.ToList() }))
                    {
                        // For example, two expenses of one category with 10 and 15 give one slice
                        // of 25.
                        float total = 0;
                        foreach (var exp in byCategory.Expenses)
                            total += (float)exp.TotalAmountDouble;
                        // One chart slice per category. The slice color comes from the category
                        // catalog and feeds the palette in LoadDonutCharts, so slices and palette
                        // keep the same order.
                        ExpensesByCategry_ChartItems.Add(new ChartItem(byCategory.IdCategory, total, ReturnHTMLColor(byCategory.IdCategory)));
                    }
                    foreach (var byType in IncludedExpensesList
                    .GroupBy(e => e.TypeID)
                    .Select(g => new { IdCategoryType = g.Key, Expenses = g.ToList() }))
                    {
                        float total = 0;
                        foreach (var exp in byType.Expenses)
                            total += (float)exp.TotalAmountDouble;
                        ExpensesByType_ChartItems.Add(new ChartItem(byType.IdCategoryType, total, ReturnExpenseTypeColor(byType.IdCategoryType)));
                    }
                }
                await LoadDonutCharts();
            }
            finally
            {
                await Task.Delay(50);
            }
        }
        /// <summary>
        /// Turns the chart items into palettes, legends and titles. Legends and palettes are
        /// cleared every time, and with no included expenses nothing else is set.
        /// </summary>
        async Task LoadDonutCharts()
        {
            try
            {
                ExpensesByCategory_ChartLegend.Clear();
                ExpensesByCategry_ColorsPallete.Clear();
                ExpensesByType_ChartLegend.Clear();
                ExpensesByType_ColorsPallete.Clear();

                if (IncludedExpensesList.Count > 0)
                {
                    var symbol = IncludedExpensesList[0].Symbol;
                    foreach (var i in ExpensesByCategry_ChartItems)
                    {
                        ExpensesByCategry_ColorsPallete.Add(Color.FromHex(i.Color));
                    }

                    // The palette is built in the same order as the chart items, so each slice
                    // takes its category color.
                    ExpensesByCategory_ChartStyle = new PieChartStyle
                    {
                        Palette = ExpensesByCategry_ColorsPallete.ToArray(),
                        SeriesIndent = 100
                    };

                    foreach (var i in ExpensesByCategry_ChartItems)
                    {
                        // Category shares are computed against TotalExpenses, which is the sum of
                        // the formatted amounts. Type shares below are computed against their own
                        // sum of TotalAmountDouble.
                        float percentage = (i.Value * 100) / TotalExpenses;
                        ExpensesByCategory_ChartLegend.Add(new ChartLegend()
                        {
                            Title = ReturnExpenseCategoryName(i.Id_Categoy),
                            ImageSource = ReturnExpenseCategoryImage(i.Id_Categoy),
                            BackgroundColor = i.Color,
                            Value = i.Value,
                            ValueString = ConvertIsDecimalOrNot(i.Value) + symbol,
                            Percentage = "(" + ConvertIsDecimalOrNot(percentage) + "%)"
                        });
                    }

                    ExpensesByCategory_ChartTitle = AppResources.Total + "\n" + ConvertIsDecimalOrNot(TotalExpenses) + symbol;
                    float totalAmount = 0;
                    // The type total is summed from the items themselves, so the type shares add
                    // up against the figure shown in the chart title.
                    foreach (var i in ExpensesByType_ChartItems)
                    {
                        ExpensesByType_ColorsPallete.Add(Color.FromHex(i.Color));
                        totalAmount += i.Value;
                    }

                    ExpensesByType_ChartStyle = new PieChartStyle
                    {
                        Palette = ExpensesByType_ColorsPallete.ToArray(),
                        SeriesIndent = 100
                    };

                    foreach (var i in ExpensesByType_ChartItems)
                    {
                        // For example, a type summing 30 out of a total of 120 gives 25 percent.
                        float percentage = (i.Value * 100) / totalAmount;
                        ExpensesByType_ChartLegend.Add(new ChartLegend()
                        {
                            Title = ReturnExpenseTypeName(i.Id_Categoy),
                            ImageSource = "",
                            BackgroundColor = i.Color,
                            Value = i.Value,
                            ValueString = ConvertIsDecimalOrNot(i.Value) + symbol,
                            Percentage = "(" + ConvertIsDecimalOrNot(percentage) + "%)"
                        });
                    }

                    ExpensesByType_ChartTitle = AppResources.Total + "\n" + ConvertIsDecimalOrNot(totalAmount) + symbol;
                }
            }
            finally
            {
                await Task.Delay(50);
            }
        }
        void PerformExpenseCategoriesTabTapped()
        {
            IsExpenseCategoriesTabVisible = true;
            IsExpensesByTypeTabVisible = false;
        }
        void PerformExpensesByTypeTabTapped()
        {
            IsExpenseCategoriesTabVisible = false;
            IsExpensesByTypeTabVisible = true;
        }
        public void RemovePageInStack()
        {
            // Looks at the page directly below this one, so the stack must hold at least two
            // pages. A SearchReportsPage found there is removed, so that going back skips it.
            int indexPageEditExpense = Shell.Current.Navigation.NavigationStack.Count - 2;
            var pageToVerify = Shell.Current.Navigation.NavigationStack[indexPageEditExpense];
            var type = typeof(Views.HRM.Expenses.Reports.SearchReportsPage);
            if (pageToVerify.GetType() == type)
            {
                Page expenseEditPage;
                expenseEditPage = Shell.Current.Navigation.NavigationStack[indexPageEditExpense];
                // Removes the same entry that was checked above.
                Shell.Current.Navigation.RemovePage(expenseEditPage);
            }

        }

        /// <summary>
        /// Opens the advance popup in add mode with a green "+". The WalletPopUp setter clears the
        /// amount.
        /// </summary>
        public void PerformPlusPressed()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            PlusMinusColor = Color.Green;
            PlusMinusPrefix = "+";
            WalletPopUp = true;

        }
        /// <summary>
        /// Same as PerformPlusPressed, but in subtract mode with a red "-".
        /// </summary>
        public void PerformMinusPressed()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            PlusMinusColor = Color.Red;
            PlusMinusPrefix = "-";
            WalletPopUp = true;

        }
        /// <summary>
        /// For example, with an advance of 50, subtracting 60 gives -10 and is refused, while
        /// subtracting 50 gives 0 and is accepted. Setting Advance also recalculates the balance.
        /// </summary>
        void PerformOkPlusMinusBtn()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            var newAdvance = Advance;
            if (PlusMinusPrefix.Equals("+"))
            {
                newAdvance += NewWalletValue;
            }
            else
            {
                newAdvance -= NewWalletValue;
            }
            // The advance cannot go below zero. A change that would make it negative is refused,
            // and the popup stays open.
            if (newAdvance >= 0)
            {
                Advance = newAdvance;
                WalletPopUp = false;
            }
            else
            {
                _ = Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CannotBelow0, AppResources.Ok);
            }
        }

        public string ReturnExpenseCategoryImage(int id)
        {
            string imageName = "";
            // An unknown ID returns an empty string. The same applies to the other lookups below.
            foreach (var category in ExpenseCategories.Enumerated[0].Values)
            {
                if (category.Id == id)
                {
                    imageName = category.ImageName;
                    break;
                }
            }
            return imageName;
        }
        /// <summary>
        /// Indexes NameI18N by TwoLetterISO directly, so the category catalog must hold that
        /// language; Get2LettersISO checks only the type catalog.
        /// </summary>
        public string ReturnExpenseCategoryName(int id)
        {
            string name = "";
            foreach (var category in ExpenseCategories.Enumerated[0].Values)
            {
                if (category.Id == id)
                {
                    name = category.NameI18N[TwoLetterISO];
                    break;
                }
            }
            return name;
        }
        public string ReturnExpenseTypeName(int Id)
        {
            string name = "";
            foreach (var type in ExpenseTypes.Enumerated[0].Values)
            {
                if (type.Id == Id)
                {
                    name = NameInLanguage(type.NameI18N);
                    break;
                }
            }
            return name;
        }
        /// <summary>
        /// Type colors feed the palette of the type chart.
        /// </summary>
        public string ReturnExpenseTypeColor(int Id)
        {
            string color = "";
            foreach (var type in ExpenseTypes.Enumerated[0].Values)
            {
                if (type.Id == Id)
                {
                    color = type.HtmlColor;
                    break;
                }
            }
            return color;
        }
        /// <summary>
        /// Category colors are used for the list items and for the chart slices alike.
        /// </summary>
        public string ReturnHTMLColor(int id)
        {
            string color = "";
            foreach (var category in ExpenseCategories.Enumerated[0].Values)
            {
                if (category.Id == id)
                {
                    color = category.HtmlColor;
                    break;
                }
            }
            return color;
        }
    }
}

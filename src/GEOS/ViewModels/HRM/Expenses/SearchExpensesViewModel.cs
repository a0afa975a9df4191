/*
 * Filters, on the device, the expenses handed over through secure storage. OnAppearing reads and
 * deletes that entry once, builds one unchecked check item per distinct status and type, and runs
 * ApplyFilters. After that, typing and the Apply and Clean commands rerun ApplyFilters against the
 * same AllExpenses. ApplyFilters builds a new ExpensesToDisplay from the normalized search term
 * and the checked names, and sets the count text. Tapping an expense routes to the expense editor
 * with its ID.
 */
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using GEOS.Views.HRM.Expenses;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Expenses
{
    /// <summary>
    /// Searches, on the device, the expenses the expense list shows: by text, status and type. The
    /// list hands them over through secure storage ("jsonExpenses_ToSearchExpenses").
    /// </summary>
    public class SearchExpensesViewModel : BaseViewModel
    {
        #region PROPERTIES
        /// <summary>
        /// Null until OnAppearing has parsed the stored JSON. It also stays null when the entry is
        /// missing or unreadable, and then the page goes back. Its being set is what marks the
        /// first load as done.
        /// </summary>
        public List<ExpenseListITEM> AllExpenses;

        /// <summary>
        /// Lower-cased and with diacritics removed, or empty when the box is blank or only
        /// whitespace; inner and surrounding spaces of a non-blank entry are kept.
        /// </summary>
        private string searchTerm = string.Empty;

        private ObservableCollection<ExpenseListITEM> _expensesToDisplay;
        public ObservableCollection<ExpenseListITEM> ExpensesToDisplay
        {
            get { return _expensesToDisplay; }
            set { SetProperty(ref _expensesToDisplay, value); }
        }

        /// <summary>
        /// Rebuilt from the expenses on first load; ApplyFilters reads only the items whose
        /// IsChecked is true.
        /// </summary>
        private List<ItemToCheck> _listStatus;
        public List<ItemToCheck> ListStatus
        {
            get { return _listStatus; }
            set { SetProperty(ref _listStatus, value); }
        }

        private List<ItemToCheck> _listCategories;
        public List<ItemToCheck> ListCategories
        {
            get { return _listCategories; }
            set { SetProperty(ref _listCategories, value); }
        }

        /// <summary>
        /// False while the first load runs, so the list and filters stay hidden until ListStatus,
        /// ListCategories and ExpensesToDisplay are filled.
        /// </summary>
        private bool _layoutVisible;
        public bool LayoutVisible
        {
            get { return _layoutVisible; }
            set { SetProperty(ref _layoutVisible, value); }
        }

        private string _expensesCount;
        public string ExpensesCount
        {
            get { return _expensesCount; }
            set { SetProperty(ref _expensesCount, value); }
        }

        /// <summary>
        /// Whether the status pop-up is open; the two toggle commands close the other pop-up first,
        /// so at most one of the two is open through them.
        /// </summary>
        private bool _pop_Status;
        public bool Pop_Status
        {
            get { return _pop_Status; }
            set { SetProperty(ref _pop_Status, value); }
        }

        private bool _pop_Categories;
        public bool Pop_Categories
        {
            get { return _pop_Categories; }
            set { SetProperty(ref _pop_Categories, value); }
        }
        #endregion

        public SearchExpensesViewModel()
        {
            ExpensesToDisplay = new ObservableCollection<ExpenseListITEM>();
            ListStatus = new List<ItemToCheck>();
            ListCategories = new List<ItemToCheck>();
            // The command's parameter is the tapped expense's ID, passed on to the editor route.
            ExpenseTapped = new Command<int>(PerformGoToExpense);
        }

        #region COMMANDS
        public Command<int> ExpenseTapped { get; }

        private Command searchStatus;
        public ICommand SearchStatus => searchStatus ?? (searchStatus = new Command(() => { Pop_Categories = false; Pop_Status = !Pop_Status; }));

        private Command searchCategories;
        public ICommand SearchCategories => searchCategories ?? (searchCategories = new Command(() => { Pop_Status = false; Pop_Categories = !Pop_Categories; }));

        private Command applyFilters;
        public ICommand Apply_Filters => applyFilters ?? (applyFilters = new Command(PerformApplyFilters));

        private Command cleanFilters;
        public ICommand CleanFilters => cleanFilters ?? (cleanFilters = new Command(PerformCleanFilters));
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Loads the expenses and the filter lists the first time the page appears; coming back
        /// from an expense keeps the search as it was.
        /// </summary>
        public async void OnAppearing()
        {
            // The stored entry is removed once read, so a second OnAppearing (back from the
            // editor) would find nothing. Returning here keeps the loaded list and the current
            // filters instead of showing the error.
            if (AllExpenses != null)
            {
                return;
            }

            LayoutVisible = false;
            // Same Preferences key that Settings.IsImpersonate uses, since nameof there gives
            // "IsImpersonate".
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            try
            {
                var jsonExpenses = await SecureStorage.GetAsync("jsonExpenses_ToSearchExpenses");
                if (!string.IsNullOrEmpty(jsonExpenses))
                {
                    AllExpenses = JsonConvert.DeserializeObject<List<ExpenseListITEM>>(jsonExpenses);
                    // Removed right after a successful parse so stale expenses are not read by a
                    // later visit; on a parse error the entry is left in place.
                    SecureStorage.Remove("jsonExpenses_ToSearchExpenses");
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is only reported; AllExpenses stays null and the check
                // below shows the error and leaves.
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Runs on success and failure alike, so a loading dialog left on screen is closed
                // before any alert appears.
                UserDialogs.Instance.HideLoading();
            }

            // Reached when the entry was missing, empty, unreadable, or the JSON "null"; the alert
            // is awaited before navigating back with "..".
            if (AllExpenses == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                await Shell.Current.GoToAsync("..");
                return;
            }

            // One check item per status and per type found among the expenses, none checked.
            ListStatus = AllExpenses.Select(x => x.StatusName).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x)
                .Select(x => new ItemToCheck { Name = x }).ToList();
            // Example: types "Taxi", "Hotel", "Taxi" and one with no type give two items, Hotel
            // then Taxi, both unchecked.
            ListCategories = AllExpenses.Select(x => x.TypeName).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x)
                .Select(x => new ItemToCheck { Name = x }).ToList();

            ApplyFilters();
            LayoutVisible = true;
        }

        /// <summary>
        /// Search in the expenses those whose summary or type contains the search term
        /// </summary>
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: "Café" becomes "café" and then "cafe", so it also matches a summary written
            // "CAFE".
            searchTerm = string.IsNullOrWhiteSpace(e.NewTextValue) ? string.Empty : e.NewTextValue.ToLowerInvariant().RemoveDiacritics();

            // Text typed before the first load ends is only stored; OnAppearing's own ApplyFilters
            // call then applies it.
            if (AllExpenses != null)
            {
                ApplyFilters();
            }
        }

        /// <summary>
        /// Shows the expenses that match the search term and the checked statuses and types; an
        /// empty check list lets every value through.
        /// </summary>
        private void ApplyFilters()
        {
            // Names of the checked items; an empty list here means no status filter at all.
            List<string> status = ListStatus.Where(x => x.IsChecked).Select(x => x.Name).ToList();
            List<string> categories = ListCategories.Where(x => x.IsChecked).Select(x => x.Name).ToList();

            // The three tests are joined with AND. Example: term "taxi" with only Draft checked
            // keeps a Draft expense summarised "Taxi to airport" but drops the same expense when
            // Approved. Status and type names are matched exactly, as they come from the same
            // data.
            ExpensesToDisplay = new ObservableCollection<ExpenseListITEM>(AllExpenses.Where(expense =>
                (searchTerm.Length == 0 ||
                 (expense.Summary ?? "").ToLowerInvariant().RemoveDiacritics().Contains(searchTerm) ||
                 (expense.TypeName ?? "").ToLowerInvariant().RemoveDiacritics().Contains(searchTerm)) &&
                (status.Count == 0 || status.Contains(expense.StatusName)) &&
                (categories.Count == 0 || categories.Contains(expense.TypeName))));

            // A new collection is assigned rather than the old one refilled, so the binding gets a
            // single change notification; the count follows it.
            ExpensesCount = string.Format("{0}: {1}", AppResources.Count, ExpensesToDisplay.Count);
        }

        private void PerformApplyFilters()
        {
            // Both pop-ups close before filtering, so applying from either one hides it.
            Pop_Status = Pop_Categories = false;
            ApplyFilters();
        }

        /// <summary>
        /// Unchecks every status and type and shows all the expenses that match the search term
        /// </summary>
        private void PerformCleanFilters()
        {
            // Both lists are cleared in one pass; the search term is left untouched.
            foreach (ItemToCheck item in ListStatus.Concat(ListCategories))
            {
                item.IsChecked = false;
            }
            // Goes through PerformApplyFilters so the open pop-up closes as well.
            PerformApplyFilters();
        }

        /// <summary>
        /// Opens the expense tapped in the expense editor
        /// </summary>
        private async void PerformGoToExpense(int idExpense)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            // Example: ID 42 gives the route "EditExpense?ExpenseID=42"; both names come from
            // nameof, so renaming the page or property changes the route.
            await Shell.Current.GoToAsync($"{nameof(EditExpense)}?{nameof(EditExpenseViewModel.ExpenseID)}={idExpense}");
        }
        #endregion
    }
}

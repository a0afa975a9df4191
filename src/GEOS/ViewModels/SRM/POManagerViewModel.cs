/*
 * Drives a purchase-order list screen. LoadPOs fetches orders from the API and gives each one a
 * localized status name and color, a currency-formatted amount and a short date. LoadPOByStatus
 * then groups the orders by status name into POsByStatus, and SelectedIndex picks the current
 * group. OnAppearing either reloads everything or moves one order to a new group, guided by
 * Preferences flags and a JSON message stored in Preferences. A long press switches the head
 * button from refresh to sign mode, which sends selected orders with status id 4 to a signing
 * popup. The supplier, date-range and amount filters work on OrdersReturnedByWarehouse, a snapshot
 * of the selected group taken by AdjustFilters, and rebuild that group's OrdersToDisplay from it.
 */
#region Using

using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.SRM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.SRM;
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
using static System.String;

#endregion Using

namespace GEOS.ViewModels.SRM
{
    public class POManagerViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// One APIServices instance, created in the constructor and reused for the order, workflow
        /// and currency requests.
        /// </summary>
        APIServices api;
        /// <summary>
        /// Last order response. PerformHeadButton sets it to null before a refresh, so the check in
        /// the finally block of LoadPOs sees whether the new fetch produced a list.
        /// </summary>
        PurchaseOrdersList PurchaseOrdersList;
        public string PrefCurrency { get; set; }
        /// <summary>
        /// Fetched once and then cached. Maps each order's currency code to a symbol for the
        /// displayed amount and the navigation query.
        /// </summary>
        CurrencysResponse Currencys;
        /// <summary>
        /// Fetched once with argument 1. Only Workflows[0] is read: a transition whose
        /// StatusStart.Id matches an order's status id gives that order's display name and color.
        /// </summary>
        public WorkflowsResponse WorkflowsResponse;

        /// <summary>
        /// Captured once in the constructor from the current culture's short date pattern.
        /// </summary>
        public string FormatDate { get; set; }

        bool _longPressActive;

        /// <summary>
        /// The setter also swaps the head-bar icon, so the icon matches the branch
        /// PerformHeadButton takes: the sign icon in multi-select mode and the refresh icon
        /// otherwise.
        /// </summary>
        public bool LongPressActive
        {
            get
            {
                return _longPressActive;
            }
            set
            {
                SetProperty(ref _longPressActive, value);

                if (value)
                {
                    IconHeadBar = "ic_sign.png";
                }
                else
                {
                    IconHeadBar = "ic_refreshWhite.png";
                }
            }
        }

        ObservableCollection<GroupedPOStates> _posByStatus;

        /// <summary>
        /// One GroupedPOStates per status display name, indexed by SelectedIndex. LoadPOByStatus
        /// replaces the whole collection; ChangeStatusOfPOInLists edits it in place.
        /// </summary>
        public ObservableCollection<GroupedPOStates> POsByStatus
        {
            get
            {
                return _posByStatus;
            }
            set
            {
                SetProperty(ref _posByStatus, value);
            }
        }

        const int UnselectedIndex = -1; // Default value for unselected row.
        int selectedIndex = UnselectedIndex;

        /// <summary>
        /// A tab change leaves multi-select mode and moves the IsSelected flag from the old group
        /// to the new one. If indexing throws at the first group, the exception is swallowed before
        /// the field changes. If it throws at the second, the new index is already stored.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Runs while selectedIndex still points at the old group, so CancelLongPress
                // clears SelectAll on the group being left.
                if (LongPressActive)
                {
                    CancelLongPress();
                }
                try
                {
                    // An equal value changes nothing. LoadPOByStatus writes the backing field to
                    // -1 first so that this check does not skip its update.
                    if (selectedIndex == value)
                    {
                        return;
                    }
                    // With -1 there is no previously selected group to clear.
                    if (selectedIndex != UnselectedIndex)
                    {
                        POsByStatus[selectedIndex].IsSelected = false;
                    }
                    SetProperty(ref selectedIndex, value);
                    if (selectedIndex != UnselectedIndex)
                    {
                        POsByStatus[selectedIndex].IsSelected = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        bool _isVisible;

        /// <summary>
        /// Set to false while a reload runs, and set to true only when LoadPOs finishes with at
        /// least one order.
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

        Command headButton;

        /// <summary>
        /// Created on first access. What it does depends on LongPressActive: it signs in
        /// multi-select mode and reloads otherwise.
        /// </summary>
        public ICommand HeadButton
        {
            get
            {
                if (headButton == null)
                {
                    headButton = new Command(PerformHeadButton);
                }
                return headButton;
            }
        }

        string _iconHeadBar;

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

        Command longPressCommand;

        /// <summary>
        /// Enters multi-select mode, but only when the selected group allows a long press.
        /// </summary>
        public ICommand LongPressCommand
        {
            get
            {
                if (longPressCommand == null)
                {
                    longPressCommand = new Command(LongPress);
                }
                return longPressCommand;
            }
        }

        Command cancelCommand;

        /// <summary>
        /// Leaves multi-select mode and clears SelectAll on the selected group.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Command(CancelLongPress);
                }
                return cancelCommand;
            }
        }

        /// <summary>
        /// Copy of the selected group's OrdersToDisplay, made by AdjustFilters. DisplayFilteredPOs
        /// filters from it and restores from it. ChangeStatusOfPOInLists removes a moved order from
        /// it so a later filter cannot bring the order back.
        /// </summary>
        List<Order> OrdersReturnedByWarehouse;

        Command applyFilter;

        /// <summary>
        /// Turns the current filter values into chips and refilters the selected group.
        /// </summary>
        public ICommand ApplyFilter
        {
            get
            {
                if (applyFilter == null)
                {
                    applyFilter = new Command(PerformApplyFilter);
                }
                return applyFilter;
            }
        }

        string _supplierSelected;

        /// <summary>
        /// Compared exactly with order.Supplier.RegisteredName. A null or empty value means no
        /// supplier filter.
        /// </summary>
        public string SupplierSelected
        {
            get { return _supplierSelected; }
            set { SetProperty(ref _supplierSelected, value); }
        }

        List<Supplier> _suggestionSuppliers;

        /// <summary>
        /// Replaced as a whole by the "SuggestionSuppliersPOs" message handled in the constructor.
        /// </summary>
        public List<Supplier> SuggestionSuppliers
        {
            get { return _suggestionSuppliers; }
            set { SetProperty(ref _suggestionSuppliers, value); }
        }

        double? _minAmount;

        /// <summary>
        /// Each amount setter checks the pair again. HasErrorAmount is true only when both amounts
        /// are set and the minimum exceeds the maximum. For example, Min 500 with Max 100 gives
        /// true, and clearing either one gives false.
        /// </summary>
        public double? MinAmount
        {
            get { return _minAmount; }
            set
            {
                SetProperty(ref _minAmount, value);
                if (value > MaxAmount && value != null && MaxAmount != null)
                {
                    HasErrorAmount = true;
                }
                else
                {
                    HasErrorAmount = false;
                }
            }
        }

        double? _maxAmount;

        public double? MaxAmount
        {
            get { return _maxAmount; }
            set
            {
                SetProperty(ref _maxAmount, value);
                if (MinAmount > value && value != null && MinAmount != null)
                {
                    HasErrorAmount = true;
                }
                else
                {
                    HasErrorAmount = false;
                }
            }
        }

        bool _hasErrorAmount;

        /// <summary>
        /// While true, PerformApplyFilter does nothing.
        /// </summary>
        public bool HasErrorAmount
        {
            get
            {
                return _hasErrorAmount;
            }
            set
            {
                SetProperty(ref _hasErrorAmount, value);
            }
        }

        bool _hasErrorDates;

        public bool HasErrorDates
        {
            get
            {
                return _hasErrorDates;
            }
            set
            {
                SetProperty(ref _hasErrorDates, value);
            }
        }

        DateTime _fromDate;

        /// <summary>
        /// The date range is checked only when both dates are non-default. Otherwise HasErrorDates
        /// keeps its previous value. For example, From day 10 with To day 1 flags an error, and
        /// From equal to To does not.
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                SetProperty(ref _fromDate, value);
                if (value != default(DateTime) && ToDate != default(DateTime))
                {
                    if (DateTime.Compare(value, ToDate) > 0)
                    {
                        HasErrorDates = true;
                    }
                    else
                    {
                        HasErrorDates = false;
                    }
                }
            }
        }

        DateTime _toDate;

        /// <summary>
        /// Mirrors the FromDate check from the other side, so the last date set decides the error
        /// flag.
        /// </summary>
        public DateTime ToDate
        {
            get
            {
                return _toDate;
            }
            set
            {
                SetProperty(ref _toDate, value);
                if (value != default(DateTime) && FromDate != default(DateTime))
                {
                    if (DateTime.Compare(value, FromDate) < 0)
                    {
                        HasErrorDates = true;
                    }
                    else
                    {
                        HasErrorDates = false;
                    }
                }
            }
        }

        DateTime _minDate;

        /// <summary>
        /// Set by AdjustFilters to the oldest creation date in the selected group. A FromDate equal
        /// to MinDate means no lower date filter.
        /// </summary>
        public DateTime MinDate
        {
            get { return _minDate; }
            set { SetProperty(ref _minDate, value); }
        }

        DateTime _maxDate;

        /// <summary>
        /// Set by AdjustFilters to the newest creation date in the selected group. A ToDate equal
        /// to MaxDate means no upper date filter.
        /// </summary>
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }

        ObservableCollection<FilterBallon> _filtersList;

        /// <summary>
        /// Chips for the active filters. Each chip's Type ("supplier", "fromDate", "toDate",
        /// "minAmount", "maxAmount") tells PerformRemoveFromFilter which value to reset.
        /// </summary>
        public ObservableCollection<FilterBallon> FiltersList
        {
            get { return _filtersList; }
            set { SetProperty(ref _filtersList, value); }
        }

        Command removeAllFilters;

        public ICommand RemoveAllFilters
        {
            get
            {
                if (removeAllFilters == null)
                {
                    removeAllFilters = new Command(PerformRemoveAllFilters);
                }

                return removeAllFilters;
            }
        }

        bool _permissionToApplyFilters;

        /// <summary>
        /// True only when the group last checked has orders on display. PerformApplyFilter requires
        /// it.
        /// </summary>
        public bool PermissionToApplyFilters
        {
            get { return _permissionToApplyFilters; }
            set { SetProperty(ref _permissionToApplyFilters, value); }
        }

        /// <summary>
        /// Opens the detail page for the tapped order.
        /// </summary>
        public Command POTapped { get; }

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Sets up the date pattern, the API client and the preferred currency, which defaults to
        /// "EUR". Then subscribes to the signing-success and supplier-suggestion messages and
        /// creates the filter collection and commands.
        /// </summary>
        public POManagerViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();
            POTapped = new Command<Order>(PerformPOTapped);
            PrefCurrency = Preferences.Get("PrefCurrency", "EUR");
            SuggestionSuppliers = new List<Supplier>();

            // After a successful signature the screen runs OnAppearing again. That reloads only if
            // POsByStatus is null or a Preferences flag asks for it.
            MessagingCenter.Subscribe<PopUpToSign>(this, "SuccessSigned_POManagerPage", (s) =>
            {
                OnAppearing();
            });

            // New supplier suggestions also reset every filter through AdjustFilters.
            // AdjustFilters does nothing while POsByStatus is still null.
            MessagingCenter.Subscribe<List<Supplier>>(this, "SuggestionSuppliersPOs", (value) =>
            {
                SuggestionSuppliers.Clear();
                SuggestionSuppliers = value;
                AdjustFilters();
            });

            // AdjustFilters reads FiltersList.Count, so the collection must exist before any
            // message can reach it.
            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
        }

        public Command<FilterBallon> RemoveFromFilter { get; }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Always leaves multi-select mode first. Then it takes one of three paths: a full reload,
        /// a single order changing status, or nothing.
        /// </summary>
        public async void OnAppearing()
        {
            LongPressActive = false;

            #region Load All Lists of PO

            // A full reload happens on the first appearance or when "IsNeededReLoadPOList" is set.
            // The flag is cleared only after LoadPOs returns.
            if (POsByStatus == null || Preferences.Get("IsNeededReLoadPOList", false))
            {
                IsVisible = false;
                await GetUserID();
                await LoadPOs();
                Preferences.Set("IsNeededReLoadPOList", false);
            }
            else if (Preferences.Get("ChangeStatusOfPOInLists", false))
            {
                // The flag and the JSON are cleared only when the JSON is non-empty. An empty
                // value leaves "ChangeStatusOfPOInLists" set, so this branch is checked again on
                // the next appearance.
                string infoPOchanged = Preferences.Get("jsonInfoToChangePOStatus", "");
                if (!string.IsNullOrEmpty(infoPOchanged))
                {
                    // Only IdPO and IdTransition are read from the message, by
                    // ChangeStatusOfPOInLists.
                    MessageToTransitionPO info = Newtonsoft.Json.JsonConvert.DeserializeObject<MessageToTransitionPO>(infoPOchanged);
                    await ChangeStatusOfPOInLists(info);
                    Preferences.Set("ChangeStatusOfPOInLists", false);
                    Preferences.Remove("jsonInfoToChangePOStatus");
                }
            }
            #endregion Load All Lists of PO
        }

        /// <summary>
        /// The fetches run in try and all display work runs in finally. So after a failed fetch and
        /// the error popup, the finally block still decides whether to build the groups or navigate
        /// back.
        /// </summary>
        async Task LoadPOs()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);
            #region POs
            try
            {
                // Load POs here
                switch (UserID)
                {
                    case 21:
                        PurchaseOrdersList = await api.GetPurchaseOrders("ETHQ", PrefCurrency, "&Warehouse=ETHQ&Status=3,4");
                        break;
                    case 303:
                        PurchaseOrdersList = await api.GetPurchaseOrders("EAES,EARO", PrefCurrency, "&Warehouse=EAES,EWHQ,EWRO&Status=3,4");
                        break;
                    default:
                        PurchaseOrdersList = await api.GetPurchaseOrders("EAES,EARO,ETHQ", PrefCurrency, null);
                        break;
                }

                // Workflows and currencies are fetched only while they are null, so a refresh
                // reuses the first responses.
                if (WorkflowsResponse == null)
                {
                    WorkflowsResponse = await api.GetWorkFlows(1);
                }

                if (Currencys == null)
                {
                     Currencys = await api.GetAllCurrencys();
                }
            }
            catch (Exception ex)
            {
                // The error is sent to App Center Crashes with event details, and then the
                // no-connection popup is shown.
                Dictionary<string, string> eventLogDetail = await SendDataToAppCenter();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, eventLogDetail);
                var popup = new PopUpNoConnection(null, null, ex);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // All three responses are needed to build the display. If any is missing, the page
                // navigates back one level.
                if (PurchaseOrdersList != null && Currencys != null && WorkflowsResponse != null)
                {
                    // TwoLetterISO must be set before the NameI18N lookups in the loop below.
                    Get2LettersISO();
                    if (PurchaseOrdersList.Orders.Count > 0)
                    {
                        foreach (Order order in PurchaseOrdersList.Orders)
                        {
                            // Update the StatusName and Status Color by workflow order
                            Transition transition = WorkflowsResponse.Workflows[0].Transitions.FirstOrDefault(t => t.StatusStart.Id == order.Status.Id);

                            // An order whose status starts no transition keeps the
                            // StatusNameDisplay it arrived with, and that value becomes its group
                            // key.
                            if (transition != null)
                            {
                                order.StatusNameDisplay = transition.StatusStart.NameI18N[TwoLetterISO];
                                order.StatusColorDisplay = transition.StatusStart.HtmlColor;
                            }

                            order.IsSelected = false; // In this way we que ensure that the by default orders are not selected

                            // Transform the symbol and the amount for display
                            string symbol = Currencys.Currencies.Where(currency => currency.Code == order.Currency).Select(currency => currency.Symbol).FirstOrDefault();
                            order.AmountToDisplay = ConvertIsDecimalOrNot(order.Amount) + symbol;

                            // CreationDate must be in yyyy-MM-dd form. ParseExact throws on any
                            // other format.
                            order.DateToDisplay = DateTime.ParseExact(order.CreationDate, "yyyy-MM-dd", CultureInfo.CurrentCulture).ToShortDateString();
                        }

                        LoadPOByStatus();

                        IsVisible = true;
                    }
                    else
                    {
                        // With zero orders there is nothing to group: an alert is shown and the
                        // page navigates back.
                        await App.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.DontHaveOrders, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
            #endregion POs
        }

        /// <summary>
        /// Orders are sorted newest first and grouped by display name. GroupBy keeps the order in
        /// which keys first appear, so groups are ordered by their newest order. The first group
        /// whose first order has status id 3 is moved to the front. For example, A (newest day 5)
        /// and B (status 3, newest day 1) become [B, A].
        /// </summary>
        public void LoadPOByStatus()
        {
            ObservableCollection<GroupedPOStates> posByGroup = new ObservableCollection<GroupedPOStates>();
            // This query is deferred, so each foreach below re-sorts and regroups
            // PurchaseOrdersList.Orders.
            IEnumerable<IGrouping<string, Order>> groups = PurchaseOrdersList.Orders
                    .OrderByDescending(order => DateTime.ParseExact(order.CreationDate, "yyyy-MM-dd", null))
                    .GroupBy(o => o.StatusNameDisplay);

            // Ordenar los grupos, colocando aquellos que incluyen la propiedad StatusId = 3 al principio
            foreach (var group in groups)
            {
                // Only the first order of each group is checked, and the break keeps just one
                // group at the front.
                if (group.First().Status.Id == 3)
                {
                    posByGroup.Add(new GroupedPOStates(group.Key, group, null));
                    break;
                }
            }

            //Now add the rest of the groups
            if (posByGroup.Count > 0)
            {
                foreach (var group in groups)
                {
                    // Every group except the one already placed at index 0 is added, in its
                    // original order.
                    if (!posByGroup[0].GroupKey.Equals(group.Key))
                    {
                        posByGroup.Add(new GroupedPOStates(group.Key, group, null));
                    }
                }
            }
            else
            {
                foreach (var group in groups)
                {
                    posByGroup.Add(new GroupedPOStates(group.Key, group, null));
                }
            }

            POsByStatus = posByGroup;

            // Trigger the setter
            selectedIndex = UnselectedIndex;
            // Because the field was reset to -1 above, the setter does not clear IsSelected on an
            // index of the new collection, and it still notifies even when the previous index was
            // already 0.
            SelectedIndex = 0;
        }

        /// <summary>
        /// Taps are ignored while LongPressActive is true. Otherwise the order's code, site,
        /// currency symbol, currency code and exchange rate go to InfoPOPage as route query
        /// parameters.
        /// </summary>
        async void PerformPOTapped(Order order)
        {
            // This returns early when GetBusyStatus() equals BusyStatus.Busy. The same guard is used by
            // the head button, cancel and apply filter.
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (!LongPressActive)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);

                string POCurrencySymbol = Currencys.Currencies.FirstOrDefault(c => c.Code.Equals(order.Currency)).Symbol;
                // nameof(order.ExchangeRate) produces the literal query key "ExchangeRate".
                await Shell.Current.GoToAsync($"InfoPOPage?POCode={order.Code}&Plant={order.TeltarexSite}&SymbolCurrency={POCurrencySymbol}&CurrencyCode={order.Currency}" + $"&{nameof(order.ExchangeRate)}={order.ExchangeRate}");
            }
        }

        /// <summary>
        /// Moves one order from the group it is in to the group of its new status. It updates the
        /// counts, the warehouse pickers and the display fields on the way. The list changes are
        /// made inside Device.BeginInvokeOnMainThread.
        /// </summary>
        async Task ChangeStatusOfPOInLists(MessageToTransitionPO info)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Search all objects in a list for the owner
                    Order PO = null;

                    // Iterate over the observable list of objects
                    foreach (GroupedPOStates g in POsByStatus)
                    {
                        // Search all objects in a list for the owner
                        PO = g.Orders.Where(o => o.Id == info.IdPO).FirstOrDefault();

                        if (PO != null)
                        {
                            // IdTransition is used directly as the order's new status id. Later it
                            // also selects the target group and the transition for the display
                            // name.
                            PO.Status.Id = info.IdTransition;

                            // Now remove the PO of this list
                            g.Orders.Remove(PO);
                            g.OrdersToDisplay.Remove(PO);
                            // The order is removed from the group's full list, its displayed list
                            // and the filter snapshot, so filtering cannot bring it back.
                            OrdersReturnedByWarehouse.Remove(PO);

                            // The permission reflects the group the order left, which may not be
                            // the selected one.
                            if (g.OrdersToDisplay.Count == 0)
                            {
                                PermissionToApplyFilters = false;
                            }
                            else
                            {
                                PermissionToApplyFilters = true;
                            }

                            g.CountPOs = $"{AppResources.Count}: {g.OrdersToDisplay.Count()}";

                            // Update warehouses picker
                            if (g.Orders.Where(o => o.Warehouse == PO.Warehouse).FirstOrDefault() == null)
                            {
                                if (g.WarehousesList.Count > 2)
                                {
                                    g.WarehousesList.RemoveAll(w => w.Name == PO.Warehouse);
                                }
                                if (g.WarehousesList.Count == 2)
                                {
                                    // In this case it's time to remove 'All'
                                    g.SelectedWarehouse = g.WarehousesList.Where(w => w.Name != AppResources.All).FirstOrDefault();
                                    g.WarehousesList.RemoveAll(w => w.Name == AppResources.All);
                                    g.MoreThanOneWarehouseVisible = false;
                                }

                                g.NumberWarehouses = $"{g.WarehousesList.Count()}";
                            }

                            break;
                        }
                    }

                    // If the order is in no group, nothing else changes.
                    if (PO == null)
                    {
                        return;
                    }

                    // Update the StatusName and Status Color by workflow order
                    Transition transition = WorkflowsResponse.Workflows[0].Transitions.FirstOrDefault(t => t.StatusStart.Id == info.IdTransition);

                    if (transition != null)
                    {
                        PO.StatusNameDisplay = transition.StatusStart.NameI18N[TwoLetterISO];
                        PO.StatusColorDisplay = transition.StatusStart.HtmlColor;
                    }

                    // Now move the PO to the new list if this list exists
                    bool GroupExistBefore = false;
                    foreach (var group in POsByStatus)
                    {
                        // The target group is matched by StatusID, not by display name.
                        if (group.StatusID == info.IdTransition)
                        {
                            group.Orders.Add(PO); // This is the list
                            // warehouses counts real warehouse names. One is subtracted for the
                            // 'All' entry when the list has at least two entries.
                            int warehouses = group.WarehousesList.Count();
                            if (warehouses >= 2)
                            {
                                warehouses--; //This for decrease the counter by the 'All'
                            }
                            if (group.Orders.Count > 0)
                            {
                                foreach (Order order in group.Orders)
                                {
                                    // Every order in the group, including the one just added, adds
                                    // its warehouse if it is missing, and each addition raises the
                                    // count.
                                    if (group.WarehousesList.Where(w => w.Name.Equals(order.Warehouse)).FirstOrDefault() == null)
                                    {
                                        group.WarehousesList.Add(new WarehousePicker() { Name = order.Warehouse });
                                        warehouses++;
                                    }
                                }
                            }
                            else
                            {
                                if (group.WarehousesList.Where(w => w.Name.Equals(PO.Warehouse)).FirstOrDefault() == null)
                                {
                                    group.WarehousesList.Add(new WarehousePicker() { Name = PO.Warehouse });
                                    warehouses++;
                                }
                            }
                            // From 2 to 9 warehouses, the number itself is shown. Above 9, "+9" is
                            // shown; for example, 12 shows "+9". With one warehouse these fields
                            // are left as they were.
                            if (warehouses > 1 && warehouses <= 9)
                            {
                                group.MoreThanOneWarehouseVisible = true;
                                group.NumberWarehouses = $"{warehouses}";

                            }
                            else if (warehouses > 9)
                            {
                                group.MoreThanOneWarehouseVisible = true;
                                group.NumberWarehouses = $"+9";
                            }

                            // Once there is more than one warehouse, 'All' is inserted at index 0
                            // unless it is already there.
                            if(warehouses > 1 && !Equals(group.WarehousesList[0].Name, AppResources.All))
                            {
                                group.WarehousesList.Insert(0, new WarehousePicker() { Name = AppResources.All }); //This for keep the 'All' as the first position in the list
                            }

                            GroupExistBefore = true;
                            break;
                        }
                    }

                    // If no group has that status, a new group is built from this single order.
                    // For users 21 and 303 this happens only for status ids 3 and 4.
                    if (!GroupExistBefore)
                    {
                        if (UserID == 21 || UserID == 303)
                        {
                            if (PO.Status.Id == 3 || PO.Status.Id == 4)
                            {
                                POsByStatus.Add(new GroupedPOStates(PO.StatusNameDisplay, null, PO));
                            }
                        }
                        else
                        {
                            POsByStatus.Add(new GroupedPOStates(PO.StatusNameDisplay, null, PO));
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // The error is sent to App Center and a generic error alert is shown.
                Dictionary<string, string> eventLogDetail = await SendDataToAppCenter();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, eventLogDetail);
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// In sign mode, only the selected group's selected orders are considered. Orders with
        /// status id 4 are sent to the popup; any other selected order triggers a warning, but the
        /// valid ones still go. For example, 2 orders with status 4 and 1 with status 3 give an
        /// alert and then a popup with 2 orders. Outside sign mode the button reloads everything.
        /// </summary>
        async void PerformHeadButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (LongPressActive)
            {
                bool invalidStatus = false;

                //We have to check if all orders to sign have the correct status
                List<Order> ordersToSign = new List<Order>();
                foreach (Order order in POsByStatus[selectedIndex].Orders)
                {
                    if (order.IsSelected)
                    {
                        if (order.Status.Id == 4)
                        {
                            ordersToSign.Add(order);
                        }
                        else
                        {
                            invalidStatus = true;
                        }
                    }
                }

                if (invalidStatus)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SigningAlertStatus, AppResources.Ok);
                }

                if (ordersToSign.Count > 0)
                {
                    var popup = new PopUpToSign(ordersToSign, null);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
                else
                {
                    // Shown when no selected order has status id 4.
                    await Application.Current.MainPage.DisplayAlert("", AppResources.SelectApprovedPOs, AppResources.Ok);
                }
            }
            else
            {
                // The cached workflows and currencies are kept, and LoadPOByStatus replaces the
                // cleared collection once the orders arrive.
                IsVisible = false;
                PurchaseOrdersList = null;
                POsByStatus.Clear();
                await LoadPOs();
            }
        }

        /// <summary>
        /// Works only when not already in multi-select mode and the selected group sets
        /// PermissionToLongPress. It vibrates for 250 ms and shows a one-time tip unless that was
        /// turned off.
        /// </summary>
        void LongPress()
        {
            if (!LongPressActive && POsByStatus[SelectedIndex].PermissionToLongPress)
            {
                Vibration.Vibrate(250);
                if (!Preferences.Get("LongPressAlert", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.MultiSelectionActive,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) =>
                        {
                            // The cancel button is labelled "don't show again", so pressing it
                            // stores the preference that suppresses the tip.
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
        /// Ignored while busy, in which case multi-select mode stays on. The SelectedIndex setter
        /// also calls this before a tab change.
        /// </summary>
        void CancelLongPress()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            POsByStatus[selectedIndex].SelectAll = false;
            Vibration.Vibrate(250);
            LongPressActive = false;
        }

        /// <summary>
        /// Resets the filter state for the selected group: the snapshot, the date bounds, the
        /// supplier, the amounts and the chips. It relies on OrdersToDisplay being newest first, as
        /// built by LoadPOByStatus. For example, days 12, 3 and 1 give MinDate day 1 and MaxDate
        /// day 12.
        /// </summary>
        void AdjustFilters()
        {
            if (POsByStatus == null)
            {
                return;
            }

            if (SelectedIndex >= 0 && POsByStatus[SelectedIndex] != null && POsByStatus[SelectedIndex].OrdersToDisplay.Count > 0)
            {
                PermissionToApplyFilters = true;
                OrdersReturnedByWarehouse = new List<Order>(POsByStatus[SelectedIndex].OrdersToDisplay);
                var lastIndex = POsByStatus[SelectedIndex].OrdersToDisplay.Count - 1;
                // Min Date Logic
                MinDate = DateTime.ParseExact(POsByStatus[SelectedIndex].OrdersToDisplay[lastIndex].CreationDate, "yyyy-MM-dd", null);

                // Max Date Logic
                MaxDate = DateTime.ParseExact(POsByStatus[SelectedIndex].OrdersToDisplay[0].CreationDate, "yyyy-MM-dd", null);

                // FromDate is set first, and its setter compares it with the old ToDate. The
                // ToDate setter then compares both new values and settles HasErrorDates.
                FromDate = DateTime.ParseExact(POsByStatus[SelectedIndex].OrdersToDisplay[lastIndex].CreationDate, "yyyy-MM-dd", null);
                ToDate = DateTime.ParseExact(POsByStatus[SelectedIndex].OrdersToDisplay[0].CreationDate, "yyyy-MM-dd", null);

            }
            else
            {
                // An empty group turns filtering off, and all four dates are set to the current
                // time.
                PermissionToApplyFilters = false;
                MinDate = DateTime.Now;
                MaxDate = DateTime.Now;
                FromDate = DateTime.Now;
                ToDate = DateTime.Now;
            }

            SupplierSelected = null;
            MinAmount = null;
            MaxAmount = null;

            //Remove only if there any filter
            if (FiltersList.Count > 0)
            {
                FiltersList.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the selected group's OrdersToDisplay from the snapshot. With no chips it
        /// restores the whole snapshot as a new collection. Otherwise it keeps only the orders that
        /// pass every filter value that is currently set.
        /// </summary>
        async Task DisplayFilteredPOs()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            POsByStatus[SelectedIndex].OrdersToDisplay.Clear();

            if (FiltersList.Count == 0)
            {
                //We have to reset the list
                POsByStatus[SelectedIndex].OrdersToDisplay = new ObservableCollection<Order>(OrdersReturnedByWarehouse);
            }
            else
            {
                try
                {
                    foreach (Order order in OrdersReturnedByWarehouse)
                    {
                        bool hasToBeRemovedFromList = false;
                        // The filters run in turn, and each one runs only while the order is still
                        // kept. The first filter that fails decides the result.
                        if (!IsNullOrEmpty(SupplierSelected) && !SupplierSelected.Equals(order.Supplier.RegisteredName))
                        {
                            hasToBeRemovedFromList = true;
                        }

                        if (!hasToBeRemovedFromList)
                        {
                            // The upper date applies only when ToDate differs from MaxDate, and it
                            // is inclusive. For example, with ToDate day 5, an order on day 6 is
                            // removed and one on day 5 is kept.
                            if (MaxDate != ToDate && ((ToDate < DateTime.ParseExact(order.CreationDate, "yyyy-MM-dd", null))))
                            {
                                hasToBeRemovedFromList = true;
                            }
                        }

                        if (!hasToBeRemovedFromList)
                        {
                            // The lower date applies only when FromDate differs from MinDate, and
                            // it is also inclusive.
                            if (MinDate != FromDate && ((FromDate > DateTime.ParseExact(order.CreationDate, "yyyy-MM-dd", null))))
                            {
                                hasToBeRemovedFromList = true;
                            }
                        }

                        if (!hasToBeRemovedFromList)
                        {
                            // Both amount bounds are inclusive. For example, MaxAmount 100 keeps
                            // an order of 100 and removes one of 100.01.
                            if (MaxAmount != null && ((MaxAmount < order.Amount)))
                            {
                                hasToBeRemovedFromList = true;
                            }
                        }

                        if (!hasToBeRemovedFromList)
                        {
                            if (MinAmount != null && ((MinAmount > order.Amount)))
                            {
                                hasToBeRemovedFromList = true;
                            }
                        }


                        if (!hasToBeRemovedFromList)
                        {
                            POsByStatus[SelectedIndex].OrdersToDisplay.Add(order);
                        }

                    }
                }
                catch (Exception e)
                {
                    Dictionary<string, string> eventLogDetail = await SendDataToAppCenter();
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e, eventLogDetail);
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            // The count label is updated on both paths, after a reset or after filtering.
            POsByStatus[SelectedIndex].CountPOs = $"{AppResources.Count}: {POsByStatus[SelectedIndex].OrdersToDisplay.Count()}";

            await Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Does nothing while busy, when either range is invalid, or when PermissionToApplyFilters
        /// is false. Otherwise it rebuilds the chips from the values that differ from their
        /// defaults.
        /// </summary>
        async void PerformApplyFilter()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (!HasErrorDates && !HasErrorAmount && PermissionToApplyFilters)
            {
                FiltersList.Clear();
                if (!IsNullOrEmpty(SupplierSelected))
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "supplier",
                        ValueToDisplay = SupplierSelected
                    });
                }

                if (FromDate != MinDate)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "fromDate",
                        ValueToDisplay = $"{AppResources.FromDate}: {FromDate.ToShortDateString()}"
                    });
                }

                if (ToDate != MaxDate)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "toDate",
                        ValueToDisplay = $"{AppResources.ToDate}: {ToDate.ToShortDateString()}"
                    });
                }

                if (MinAmount != null)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "minAmount",
                        ValueToDisplay = $"{AppResources.Minimum}: {MinAmount}"
                    });
                }

                // A negative MaxAmount adds no chip.
                if (MaxAmount != null && MaxAmount >= 0)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "maxAmount",
                        ValueToDisplay = $"{AppResources.Maximum}: {MaxAmount}"
                    });
                }

                // When no chip results, the displayed list is not rebuilt.
                if (FiltersList.Count > 0)
                {
                    await DisplayFilteredPOs();
                }
            }
        }

        /// <summary>
        /// The chip is found by Type. Its value is reset to the default that means no filter, and
        /// the list is filtered again. Removing the last chip restores the whole snapshot.
        /// </summary>
        async void PerformRemoveFromFilter(FilterBallon filter)
        {
            FilterBallon filterToRemove = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (filterToRemove != null)
            {
                FiltersList.Remove(filterToRemove);

                switch (filter.Type)
                {
                    case "supplier":
                        SupplierSelected = null;
                        break;
                    case "fromDate":
                        FromDate = MinDate;
                        break;
                    case "toDate":
                        ToDate = MaxDate;
                        break;
                    case "minAmount":
                        MinAmount = null;
                        break;
                    case "maxAmount":
                        MaxAmount = null;
                        break;
                    default:
                        break;
                }

                await DisplayFilteredPOs();
            }
        }

        /// <summary>
        /// Values are reset only if any of them differs from its default. The list is filtered
        /// again only if chips existed, so values that were edited but never applied are simply
        /// reset.
        /// </summary>
        async void PerformRemoveAllFilters()
        {
            if (SupplierSelected != null || FromDate != MinDate || ToDate != MaxDate || MinAmount != null || MaxAmount != null)
            {
                SupplierSelected = null;
                FromDate = MinDate;
                ToDate = MaxDate;
                MinAmount = null;
                MaxAmount = null;

                if (FiltersList.Count > 0)
                {
                    FiltersList.Clear();

                    await DisplayFilteredPOs();
                }
            }
        }

        /// <summary>
        /// Uses the UI culture's two-letter language code, or "en" when the first transition of the
        /// first workflow has no name in that language. Only that one transition is checked, and
        /// later lookups use the same key everywhere.
        /// </summary>
        void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            // If the Culture is not compatible with VersionUx,
            // set the language by default to English
            if (!WorkflowsResponse.Workflows[0].Transitions[0].StatusStart.NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        #endregion Methods
    }
}

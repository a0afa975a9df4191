/*
 * Loads the boxes in progress for a warehouse, turns each fetched box into a display row, and
 * groups the rows into All, Open and Closed tabs with a filter panel that narrows the selected
 * tab. OnAppearing calls LoadInfo when nothing is cached or a refresh preference is set. LoadInfo
 * fetches, and LoadBoxesByStatus builds the rows and calls FillFilters to reset the filters and
 * rebuild the customer and stackable choices. Setting SelectedIndex marks a tab and posts
 * DisplayFilteredBoxes, which rebuilds that tab's visible list from the current filter values.
 * Tapping a row stores the raw fetched box in secure storage and navigates to BoxDrawerManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Models.WMS.Packing;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GEOS.ViewModels.WMS.Packing
{
    public class BoxesInProgressManagerVM : BaseViewModel
    {
        #region Atributos e Instanciações

        /// <summary>
        /// Receives a box Id, which PerformBoxTapped matches against the raw fetched boxes, not
        /// against the display rows.
        /// </summary>
        public Command<int> BoxTapped { get; }
        private APIServices api;
        /// <summary>
        /// Raw fetch result; null means not loaded or failed, which OnAppearing uses to decide on a
        /// reload and LoadInfo uses to decide whether to navigate back.
        /// </summary>
        private WMS_FetchBoxesResponse WMS_FetchBoxesResponse;

        private bool _isVisible;
        private ObservableCollection<GroupedBoxesStates> _groupedBoxesByStatus;
        /// <summary>
        /// Sentinel that keeps the SelectedIndex setter from indexing GroupedBoxesByStatus, and
        /// lets LoadInfo force the setter to run again for index 0.
        /// </summary>
        private const int UnselectedIndex = -1;
        private int selectedIndex;
        /// <summary>
        /// Balloons for the applied filters, holding at most one per Type because
        /// PerformApplyFilter rebuilds the list and adds each type once.
        /// </summary>
        private ObservableCollection<FilterBallon> _filtersList;
        public Command<FilterBallon> RemoveFromFilter { get; }
        private Command clearFilters;
        private Command applyFilter;
        private ObservableCollection<EnumeratedItem> _customerList;
        private EnumeratedItem _customerSelected;
        private List<EnumeratedItem> _stackableList;
        private EnumeratedItem _selectedStackable;
        /// <summary>
        /// Nullable range bounds; null means that side of the range is not checked.
        /// </summary>
        private int? _minWeight;
        private int? _maxWeight;
        private int? _minLength;
        private int? _maxLength;
        private int? _minHeight;
        private int? _maxHeight;
        private int? _minWidth;
        private int? _maxWidth;

        #endregion
        
        /// <summary>
        /// FiltersList is created here because every filter method reads its Count; the
        /// ClearFilters and ApplyFilter commands are created later, on first access.
        /// </summary>
        public BoxesInProgressManagerVM() {
            api = new APIServices();
            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
            BoxTapped = new Command<int>(PerformBoxTapped);
        }
        
        /// <summary>
        /// Impersonation text is refreshed on every appearance, but data is reloaded only on the
        /// first appearance or while the refresh preference is true, which LoadInfo resets only
        /// after a successful fetch.
        /// </summary>
        public async void OnAppearing() {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            
            if (WMS_FetchBoxesResponse == null || Preferences.Get("WMS_BoxesInProgress_NeedRefresh", false))
                await LoadInfo();
        }
        
        /// <summary>
        /// On a reload (content already visible) the old response is dropped first, so a failed
        /// fetch navigates back instead of showing stale boxes; on the first load IsVisible is
        /// false and this block is skipped.
        /// </summary>
        private async Task LoadInfo() {
            if (IsVisible) {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                IsVisible = false;
                WMS_FetchBoxesResponse = null;
            }
            
            try {
                // Warehouse code comes from preferences, falling back to "EWHQ" when none is
                // stored.
                WMS_FetchBoxesResponse = await api.FetchBoxesWMS_Response(Preferences.Get("PreferedWarehouse_WMS", "EWHQ"));
            }
            catch (Exception e) {
                // The error is reported with SendDataToAppCenter data and a no-connection popup is
                // shown; the response stays null, so the finally block navigates back.
                Crashes.TrackError(e, await SendDataToAppCenter());
                var page = new PopUpNoConnection(null, null, e);
                await PopupNavigation.Instance.PushAsync(page);
            }
            finally {
                // Runs after both success and failure, so either the screen is shown or the page
                // is left.
                if (WMS_FetchBoxesResponse != null) {
                    if (WMS_FetchBoxesResponse.Boxes.Count > 0)
                        await LoadBoxesByStatus();
                    else
                        GroupedBoxesByStatus = new ObservableCollection<GroupedBoxesStates> { new GroupedBoxesStates(AppResources.All, null) }; 
                    // Writing the backing field first makes the assignment of 0 differ from the
                    // stored value even if tab 0 was already selected, so the setter runs, skips
                    // clearing IsSelected on an index of the old collection, marks the new group
                    // and posts DisplayFilteredBoxes.
                    selectedIndex = UnselectedIndex;
                    SelectedIndex = 0;
                    
                    // Cleared only on this success path, so a failed load leaves a pending refresh
                    // in place.
                    Preferences.Set("WMS_BoxesInProgress_NeedRefresh", false);
                    
                    IsVisible = true;
                    await Task.Delay(150);
                }
                else {
                    // Goes back one page when no response was obtained.
                    await Shell.Current.GoToAsync("..");
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task LoadBoxesByStatus() {
            try {
                var listBoxes = new List<WMS_BoxToDisplay>();
                
                // converter as caixas que vieram do Fetch para conseguir exibir no ecran, pois o objecto contruido é diferente
                foreach (var box in WMS_FetchBoxesResponse.Boxes) {
                    // Mapping rules: null Contents counts as 0 items; the items column is 52 wide
                    // above 99 items and 26 otherwise (100 items gives 52, 99 gives 26); a null
                    // customer gives empty plant and flag texts; null SizeInCm gives an empty
                    // dimensions text but keeps SizeInCm null for the filters.
                    listBoxes.Add(new WMS_BoxToDisplay {
                        Id = box.Id,
                        Number = box.Number,
                        IsClosed = box.IsClosed,
                        IsOpen = !box.IsClosed,
                        StatusString = box.IsClosed ? AppResources.Closed : AppResources.Open,
                        StatusBackgroundColor = box.IsClosed ? Color.DarkGreen : Color.Gray,
                        ItemsQty = box.Contents != null ? box.Contents.Count : 0,
                        ItemsQty_ColumnWidht = box.Contents != null && box.Contents.Count > 99 ? 52 : 26,
                        BoxIconStatus = box.IsClosed ? "ic_closedBox.png" : "ic_openedBox.png", 
                        IsStackable = box.IsStackable,
                        BoxIsStackableColor = box.IsStackable ? Color.Green : Color.Red,
                        CustomerPlant = box.Customer != null ? box.Customer.Plant : string.Empty,
                        CustomerCountry_Flag = box.Customer != null ? $"flag_{box.Customer.Country.Iso2}.png" : string.Empty,
                        Dimensions_LxWxH = box.SizeInCm != null ? $"{box.SizeInCm.Length} x {box.SizeInCm.Width} x {box.SizeInCm.Height}" : string.Empty,
                        Weight = $"{box.TareWeightInKg} Kg",
                        TareWeightInKg = box.TareWeightInKg,
                        SizeInCm = box.SizeInCm
                    });
                }
                
                // FillFilters resets every filter value before the new groups exist, so the tabs
                // start unfiltered.
                await FillFilters();
                
                // Fixed order All, Open, Closed, so SelectedIndex 0 to 2 maps to these tabs; Open
                // and Closed hold the same row objects as All.
                GroupedBoxesByStatus = new ObservableCollection<GroupedBoxesStates> {
                    new GroupedBoxesStates(AppResources.All, listBoxes), 
                    new GroupedBoxesStates(AppResources.Open, listBoxes.Where(b => b.IsOpen).ToList()), 
                    new GroupedBoxesStates(AppResources.Closed, listBoxes.Where(b => b.IsClosed).ToList())
                };
            }
            catch (Exception e) {
                // On failure the previous groups, if any, are left unchanged and LoadInfo still
                // goes on to select tab 0.
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        /// <summary>
        /// Has no catch, so any exception reaches the catch in LoadBoxesByStatus.
        /// </summary>
        private async Task FillFilters() {
            try {
                PerformClearFilters();
                
                var customers = new ObservableCollection<EnumeratedItem>();
                foreach (var box in WMS_FetchBoxesResponse.Boxes) {
                    // Customers are de-duplicated by plant name, and the first box seen for a
                    // plant supplies its flag; two boxes with the same plant yield one entry.
                    if (box.Customer != null && !customers.Any(c => c.Namel18N.Equals(box.Customer.Plant)))
                        customers.Add(new EnumeratedItem { Namel18N = box.Customer.Plant, ImagePath = $"flag_{box.Customer.Country.Iso2}.png" });
                }

                // Sorted by plant name for the picker.
                CustomerList = new ObservableCollection<EnumeratedItem>(customers.OrderBy(c => c.Namel18N));
                // Ids 1 and 0 are the values ShouldRemoveBox and PerformApplyFilter test;
                // ImagePath carries a colour name here.
                StackableList = new List<EnumeratedItem>() {
                    new EnumeratedItem { Id = 1, Namel18N = AppResources.Yes, ImagePath = "Green" },
                    new EnumeratedItem { Id = 0, Namel18N = AppResources.No, ImagePath =  "Red"}
                };
            }
            finally {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Ignored while busy; the raw fetched box is serialized so the next page gets its full
        /// data under the "WMS_BoxInProgressTapped" key. If no box has that Id, nothing is stored
        /// and no navigation happens.
        /// </summary>
        private async void PerformBoxTapped(int id) {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);
            
            var box = WMS_FetchBoxesResponse.Boxes.FirstOrDefault(b => b.Id == id);
            if (box != null) {
                var boxJson = JsonConvert.SerializeObject(box);
                await SecureStorage.SetAsync("WMS_BoxInProgressTapped", boxJson);
                await Shell.Current.GoToAsync("BoxDrawerManager"); 
            }
        }

        /// <summary>
        /// Rebuilds BoxesToDisplay only for the selected tab; the other tabs are refreshed when
        /// selected, through the SelectedIndex setter. Filtering is gated by whether FiltersList
        /// has balloons, while the tests themselves read the filter properties.
        /// </summary>
        private async Task DisplayFilteredBoxes() {
            // A group without a box list (no boxes fetched) keeps its "no boxes" text.
            if (GetBusyStatus() == BusyStatus.Busy || GroupedBoxesByStatus[SelectedIndex].Boxes == null)
                return;
            
            try {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                
                if (FiltersList.Count > 0) {
                    var group = GroupedBoxesByStatus[SelectedIndex];
                    // Cleared and refilled in place, so the bound collection instance is kept.
                    group.BoxesToDisplay.Clear();
                    
                    foreach (var box in group.Boxes) {
                        if (!ShouldRemoveBox(box))
                            group.BoxesToDisplay.Add(box);
                    }
                }
                else {
                    // Without balloons, every box of the group is shown as a new collection.
                    GroupedBoxesByStatus[SelectedIndex].BoxesToDisplay = new ObservableCollection<WMS_BoxToDisplay>(GroupedBoxesByStatus[SelectedIndex].Boxes);
                }
            }
            catch (Exception e) {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally {
                // Runs even after an error, so the count always matches the list; for example
                // three visible boxes give the Count resource followed by ": 3".
                GroupedBoxesByStatus[SelectedIndex].BoxesCount = $"{AppResources.Count}: {GroupedBoxesByStatus[SelectedIndex].BoxesToDisplay.Count}";
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns true at the first failed check, in the order stackable, customer, weight,
        /// length, height, width. Boxes with no SizeInCm pass all three dimension checks. The
        /// customer test is exact string equality between the selected name and the box's plant.
        /// </summary>
        private bool ShouldRemoveBox(WMS_BoxToDisplay box) {
            // Verificar stackability
            if (SelectedStackable != null) {
                if ((SelectedStackable.Id == 1 && !box.IsStackable) || (SelectedStackable.Id == 0 && box.IsStackable))
                    return true;
            }

            // Verificar cliente
            if (CustomerSelected != null && !CustomerSelected.Namel18N.Equals(box.CustomerPlant))
                return true;

            // Verificar peso
            if (!IsWithinRange((double)box.TareWeightInKg, MinWeight, MaxWeight))
                return true;
            
            // Verificar comprimento
            if (box.SizeInCm != null && !IsWithinRange(box.SizeInCm.Length, MinLength, MaxLength))
                return true;

            // Verificar altura
            if (box.SizeInCm != null && !IsWithinRange(box.SizeInCm.Height, MinHeight, MaxHeight))
                return true;

            // Verificar largura
            if (box.SizeInCm != null && !IsWithinRange(box.SizeInCm.Width, MinWidth, MaxWidth))
                return true;

            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and an absent bound is ignored; with min 10 and max 20, 10 and
        /// 20 pass and 20.5 fails. If min exceeds max, no value passes.
        /// </summary>
        private bool IsWithinRange(double value, double? min, double? max) {
            if (min.HasValue && value < min.GetValueOrDefault())
                return false;
            if (max.HasValue && value > max.GetValueOrDefault())
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds the balloons from the current values and always redisplays, so with no values
        /// set the tab shows every box. A range balloon is added when either bound is set, and an
        /// unset side prints as empty text, e.g. min 5 and no max gives the Weight resource, ": 5
        /// &lt; ".
        /// </summary>
        private async void PerformApplyFilter() {
            if (FiltersList.Count >0 )
                FiltersList.Clear();
            
            // When no value is set, the balloons are cleared and the displayed boxes are
            // refreshed without filters.
            if (CustomerSelected != null || SelectedStackable != null || MinWeight != null || MaxWeight != null || MinLength != null || MaxLength != null || MinHeight != null || MaxHeight != null || MinWidth != null || MaxWidth != null) {
                if (CustomerSelected != null)
                    FiltersList.Add(new FilterBallon { ValueToDisplay = CustomerSelected.Namel18N, Type = "customer" });
                // The balloon keeps the stackable Id, 1 or 0, to pick its label.
                if (SelectedStackable != null)
                    FiltersList.Add(new FilterBallon { Id = SelectedStackable.Id, ValueToDisplay = SelectedStackable.Id == 1 ? AppResources.Stackable : AppResources.NotStackable, Type = "stackable" });
                if (MinWeight != null || MaxWeight != null)
                    FiltersList.Add(new FilterBallon { Type = "weight", ValueToDisplay = $"{AppResources.Weight}: {MinWeight} < {MaxWeight}" });
                if (MinLength != null || MaxLength != null)
                    FiltersList.Add(new FilterBallon { Type = "length", ValueToDisplay = $"{AppResources.Length}: {MinLength} < {MaxLength}" });
                if (MinHeight != null || MaxHeight != null)
                    FiltersList.Add(new FilterBallon { Type = "height", ValueToDisplay = $"{AppResources.Height}: {MinHeight} < {MaxHeight}" });
                if (MinWidth != null || MaxWidth != null)
                    FiltersList.Add(new FilterBallon { Type = "width", ValueToDisplay = $"{AppResources.Height}: {MinWidth} < {MaxWidth}" });
            }

            await DisplayFilteredBoxes();
        }

        /// <summary>
        /// Matches by Type, removes that balloon and resets the matching values, both bounds for a
        /// range, so ShouldRemoveBox stops applying them. If no balloon has that Type, nothing
        /// changes.
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter) {
            var toRemove = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (toRemove != null) {
                FiltersList.Remove(toRemove);

                switch (filter.Type) {
                    case "customer":
                        CustomerSelected = null;
                        break;
                    case "stackable":
                        SelectedStackable = null;
                        break;
                    case "weight":
                        MinWeight = null;
                        MaxWeight = null;
                        break;
                    case "length":
                        MinLength = null;
                        MaxLength = null;
                        break;
                    case "height":
                        MinHeight = null;
                        MaxHeight = null;
                        break;
                    case "width":
                        MinWidth = null;
                        MaxWidth = null;
                        break;
                } 
                await DisplayFilteredBoxes();
            }
        }
        
        /// <summary>
        /// Redisplays only when balloons existed; with none, DisplayFilteredBoxes was already
        /// showing every box, since it filters only while FiltersList has entries.
        /// </summary>
        private async void PerformClearFilters() {
            CustomerSelected = null;
            SelectedStackable = null;
            MinWeight = null;
            MaxWeight = null;
            MinLength = null;
            MaxLength = null;
            MinHeight = null;
            MaxHeight = null;
            MinWidth = null;
            MaxWidth = null;
            
            if (FiltersList.Count > 0) {
                FiltersList.Clear();
                await DisplayFilteredBoxes();
            }
        }

        #region getters and setters

        public bool IsVisible {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ObservableCollection<GroupedBoxesStates> GroupedBoxesByStatus {
            get => _groupedBoxesByStatus;
            set => SetProperty(ref _groupedBoxesByStatus, value);
        }

        /// <summary>
        /// No-op when unchanged. The value must be a valid index into GroupedBoxesByStatus.
        /// DisplayFilteredBoxes is posted to the main thread, not awaited, so it runs after the
        /// setter returns.
        /// </summary>
        public int SelectedIndex {
            get => selectedIndex;
            set {
                if (selectedIndex == value) return;
                if (selectedIndex != UnselectedIndex)
                    GroupedBoxesByStatus[selectedIndex].IsSelected = false;
                SetProperty(ref selectedIndex, value);
                if (selectedIndex != UnselectedIndex) {
                    GroupedBoxesByStatus[selectedIndex].IsSelected = true; 
                    Device.BeginInvokeOnMainThread(async () => await DisplayFilteredBoxes());
                }
            }
        }
        
        public ObservableCollection<FilterBallon> FiltersList {
            get => _filtersList;
            set => SetProperty(ref _filtersList, value);
        }
        
        /// <summary>
        /// Each command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public ICommand ClearFilters => clearFilters ?? (clearFilters = new Command(PerformClearFilters));
        public ICommand ApplyFilter => applyFilter ?? (applyFilter = new Command(PerformApplyFilter));

        public ObservableCollection<EnumeratedItem> CustomerList {
            get => _customerList;
            set => SetProperty(ref _customerList, value);
        }

        /// <summary>
        /// Its Namel18N is compared with each row's CustomerPlant.
        /// </summary>
        public EnumeratedItem CustomerSelected {
            get => _customerSelected;
            set => SetProperty(ref _customerSelected, value);
        }

        public List<EnumeratedItem> StackableList {
            get => _stackableList;
            set => SetProperty(ref _stackableList, value);
        }

        /// <summary>
        /// Its Id, 1 for stackable or 0 for not stackable, selects which boxes are kept.
        /// </summary>
        public EnumeratedItem SelectedStackable {
            get => _selectedStackable;
            set => SetProperty(ref _selectedStackable, value);
        }

        /// <summary>
        /// Whole-number bounds, converted to double when compared in IsWithinRange.
        /// </summary>
        public int? MinWeight {
            get => _minWeight;
            set => SetProperty(ref _minWeight, value);
        }
        
        public int? MaxWeight {
            get => _maxWeight;
            set => SetProperty(ref _maxWeight, value);
        }
        
        public int? MinLength {
            get => _minLength;
            set => SetProperty(ref _minLength, value);
        }
        
        public int? MaxLength {
            get => _maxLength;
            set => SetProperty(ref _maxLength, value);
        }
        
        public int? MinHeight {
            get => _minHeight;
            set => SetProperty(ref _minHeight, value);
        }
        
        public int? MaxHeight {
            get => _maxHeight;
            set => SetProperty(ref _maxHeight, value);
        }
        
        public int? MinWidth {
            get => _minWidth;
            set => SetProperty(ref _minWidth, value);
        }
        
        public int? MaxWidth {
            get => _maxWidth;
            set => SetProperty(ref _maxWidth, value);
        }
        #endregion
    }
}

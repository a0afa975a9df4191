/*
 * Holds one keyed group of purchase orders for the SRM screens and lets the user filter it by
 * warehouse. The constructor copies the orders and builds the warehouse picker list. Setting
 * IsSelected to true picks a warehouse, either the one saved under the "WareHouse_SRM" preference
 * or the first picker entry. That choice goes through the SelectedWarehouse setter into
 * DisplayOrdersList, which refills OrdersToDisplay, updates CountPOs and broadcasts the matching
 * suppliers. SelectAll then ticks or unticks only the displayed orders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GEOS.Models.SRM;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.SRM
{
    public class GroupedPOStates : BaseViewModel
    {
        /// <summary>
        /// Takes one of two paths: when orders is null the group holds just onlyOneOrder, otherwise
        /// it holds the given list; either way Orders[0] is read, so the group must end up with at
        /// least one order.
        /// </summary>
        public GroupedPOStates(string groupKey, IEnumerable<Order> orders, Order onlyOneOrder)
        {
            if (string.IsNullOrEmpty(groupKey))
            {
                GroupKey = string.Empty;
            }
            else
            {
                GroupKey = groupKey;
            }

            if (orders == null)
            {
                Orders = new ObservableCollection<Order> {onlyOneOrder};
                SelectAll = false;

                // Long-press permission depends on the first order's status id alone, so the rest
                // of the group is never checked.
                if (Orders[0].Status.Id == 4)
                {
                    PermissionToLongPress = true;
                }
                else
                {
                    PermissionToLongPress = false;
                }

                // A single-order group gets a picker holding only that order's warehouse, with no
                // "All" entry.
                WarehousesList = new List<WarehousePicker>
                {
                    new WarehousePicker
                    {
                        Name = onlyOneOrder.Warehouse
                    }
                };

                OrdersToDisplay = new ObservableCollection<Order>();
                MoreThanOneWarehouseVisible = false;
            }
            else
            {
                Orders = new ObservableCollection<Order>(orders);
                SelectAll = false;

                if (Orders[0].Status.Id == 4)
                {
                    PermissionToLongPress = true;
                }
                else
                {
                    PermissionToLongPress = false;
                }

                // "All" sits at index 0, and numberWarehouse counts only the distinct warehouse
                // names added after it.
                WarehousesList = new List<WarehousePicker>
                {
                    new WarehousePicker
                    {
                        Name = AppResources.All
                    }
                };

                OrdersToDisplay = new ObservableCollection<Order>();

                var numberWarehouse = 0;
                
                foreach (var order in Orders)
                {
                    var findWarehouse =
                        WarehousesList.FirstOrDefault(w => w.Name.Equals(order.Warehouse));

                    if (findWarehouse == null)
                    {
                        WarehousesList.Add(new WarehousePicker
                        {
                            Name = order.Warehouse
                        });
                        
                        numberWarehouse++;
                    }
                }

                // For example, 3 distinct warehouses give "3", 12 give "+9", and 1 falls to the
                // else branch.
                if (numberWarehouse > 1 && numberWarehouse <= 9)
                {
                    MoreThanOneWarehouseVisible = true;
                    NumberWarehouses = $"{numberWarehouse}";
                }
                else if (numberWarehouse > 9)
                {
                    MoreThanOneWarehouseVisible = true;
                    NumberWarehouses = "+9";
                }
                else
                {
                    // With a single warehouse the "All" entry is dropped, so index 0 becomes that
                    // warehouse, which IsSelected falls back to.
                    WarehousesList.RemoveAt(0);
                    MoreThanOneWarehouseVisible = false;
                }
            }

            // The group's status is taken from its first order, like PermissionToLongPress.
            StatusID = Orders[0].Status.Id;
        }

        public ObservableCollection<Order> Orders { get; }

        private ObservableCollection<Order> _ordersToDisplay;

        public ObservableCollection<Order> OrdersToDisplay
        {
            get => _ordersToDisplay;
            set => SetProperty(ref _ordersToDisplay, value);
        }

        public List<WarehousePicker> WarehousesList { get; set; } 

        private WarehousePicker _selectedWarehouse;
        
        public WarehousePicker SelectedWarehouse
        {
            get => _selectedWarehouse;
            set
            {
                // Each selection rebuilds the displayed list. The choice is saved only when the
                // picker has more than two entries, meaning "All" plus at least two warehouses, so
                // single-warehouse groups never overwrite the saved warehouse.
                SetProperty(ref _selectedWarehouse, value);
                
                DisplayOrdersList(value.Name);
                
                if (WarehousesList.Count > 2)
                {
                    Preferences.Set("WareHouse_SRM", value.Name);
                }
            }
        }

        /// <summary>
        /// The method is async void, so callers do not wait for it. It shows a loading dialog and
        /// pauses 150 ms. It then clears and refills OrdersToDisplay, gathers one supplier per
        /// registered name, updates the count, sends the suppliers and hides the dialog after
        /// another 150 ms.
        /// </summary>
        public async void DisplayOrdersList(string warehouse)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            await Task.Delay(150);
            
            var suggestionSuppliers = new List<Supplier>();
            
#pragma warning disable 4014
            if (OrdersToDisplay.Count > 0)
            {
                
                 OrdersToDisplay.Clear();
            }
#pragma warning restore 4014
            
            // A name equal to the localized "All" text means no filter, so every order is shown.
            if (warehouse.Equals(AppResources.All))
            {
                foreach (var order in Orders)
                {
                    OrdersToDisplay.Add(order);

                    // Suppliers are deduplicated by RegisteredName, so for each name the first
                    // order's Supplier object is the one kept.
                    var findSupplierSL = suggestionSuppliers.Where(s =>
                        s.RegisteredName.Equals(order.Supplier.RegisteredName)).FirstOrDefault();

                    if (findSupplierSL == null)
                    {
                        suggestionSuppliers.Add(order.Supplier);
                    }
                }
            }
            else
            {
                foreach (var order in Orders)
                {
                    if (order.Warehouse.Equals(warehouse))
                    {
                        OrdersToDisplay.Add(order);

                        var findSupplierSL = suggestionSuppliers.Where(s =>
                            s.RegisteredName.Equals(order.Supplier.RegisteredName)).FirstOrDefault();

                        if (findSupplierSL == null)
                        {
                            suggestionSuppliers.Add(order.Supplier);
                        }
                    }
                }
            }

            // The count reflects only the filtered list, formatted as the Count resource text, a
            // colon and the number.
            CountPOs = $"{AppResources.Count}: {OrdersToDisplay.Count()}";
            
            // The supplier list itself is the message sender, so subscribers must listen for a
            // List<Supplier> sender under this message name.
            MessagingCenter.Send(suggestionSuppliers, "SuggestionSuppliersPOs");

            await Task.Delay(150);

            UserDialogs.Instance.HideLoading();
        }

        private string numberWarehouses;

        public string NumberWarehouses { get => numberWarehouses;
            set => SetProperty(ref numberWarehouses, value);
        }

        private bool _moreThanOneWarehouseVisible;
        
        public bool MoreThanOneWarehouseVisible
        {
            get => _moreThanOneWarehouseVisible;
            set => SetProperty(ref _moreThanOneWarehouseVisible, value);
        }

        private bool _permissionToLongPress;

        public bool PermissionToLongPress
        {
            get => _permissionToLongPress;
            set => SetProperty(ref _permissionToLongPress, value);
        }

        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Setting the same value again returns early, so it neither reloads the orders nor
                // resends the suppliers.
                if (value == isSelected) { return; }

                SetProperty(ref isSelected, value);

                if (value)
                {
                    // The string "null" serves as the default when no warehouse has been saved.
                    var prefWarehouse = Preferences.Get("WareHouse_SRM", "null");

                    if (!prefWarehouse.Equals("null"))
                    {
                        // The saved warehouse may not exist in this group. In that case index 0 is
                        // used, which is "All" for multi-warehouse groups and the only warehouse
                        // otherwise.
                        var findWarehouse = WarehousesList.FirstOrDefault(w => w.Name.Equals(prefWarehouse));

                        if (findWarehouse != null)
                        {
                            SelectedWarehouse = findWarehouse;
                        }
                        else
                        {
                            SelectedWarehouse = WarehousesList[0];
                        }
                    }
                    else
                    {
                        SelectedWarehouse = WarehousesList[0];   
                    }                    
                }
            }
        }

        private bool _selectAll;

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                SetProperty(ref _selectAll, value);
                
                // The constructor sets SelectAll before OrdersToDisplay exists, so this check lets
                // that early assignment pass without touching any orders.
                if (OrdersToDisplay != null)
                {
                    // Without long-press permission the flag still changes, but no order is
                    // ticked. Orders hidden by the warehouse filter are never changed.
                    if (PermissionToLongPress)
                    {
                        if (value)
                        {
                            foreach (var order in OrdersToDisplay)
                            {
                                if (!order.IsSelected)
                                {
                                    order.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            foreach (var order in OrdersToDisplay)
                            {
                                if (order.IsSelected)
                                {
                                    order.IsSelected = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        public string GroupKey { get; }

        private string _countPOs;

        public string CountPOs
        {
            get => _countPOs;
            set => SetProperty(ref _countPOs, value);
        }

        /// <summary>
        /// This is a plain field rather than a notifying property, so bindings do not see later
        /// changes to it.
        /// </summary>
        public int StatusID;
    }

    /// <summary>
    /// Picker entries are matched by Name only, both against order warehouses and against the saved
    /// preference.
    /// </summary>
    public class WarehousePicker
    {
        public string Name { get; set; }
    }
}

/*
 * Shows a popup list of suppliers that can be picked as expense attendees, filtered by a debounced
 * search. The constructor drops suppliers already present in the caller's attendee collection, and
 * the remainder backs the bound SuppliersToDisplay list. Tapping an entry asks for confirmation,
 * then appends a supplier attendee to that same collection, which the caller still references, and
 * closes the popup. Search results and the reset on an empty term are drawn from the reduced list,
 * so suppliers already chosen do not reappear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Resources;
using GEOS.Services;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToSelectSupplier : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        #region global params

        /// <summary>
        /// The caller's attendee collection, held by reference, so additions made here reach the
        /// caller without anything being returned.
        /// </summary>
        ObservableCollection<AttendeePersonInfo> CurrentExistList;
        /// <summary>
        /// Copy of the supplier list passed in, minus those already attending; every search and the
        /// reset on an empty term read from it.
        /// </summary>
        List<CostumerITEM> SuppliersList;
        List<CostumerITEM> RecentsList;
        APIServices api;
        SuppliersResponse AllSuppliers;
        public Command<CostumerITEM> SupplierTapped
        {
            get;
        }

        public Command<CostumerITEM> SwipeCommand
        {
            get;
        }

        /// <summary>
        /// Replaced on each keystroke so that the previous pending search finds its token cancelled
        /// and drops its result.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public PopUpToSelectSupplier(List<CostumerITEM> suppliersList, ObservableCollection<AttendeePersonInfo> currentList, string selectedPlant)
        {
            InitializeComponent();
            api = new APIServices();
            // Copying keeps RetirePreviousSelected from removing entries from the caller's own
            // list.
            SuppliersList = new List<CostumerITEM>(suppliersList);
            RecentsVisible = false;
            CurrentExistList = currentList;
            if (CurrentExistList.Count > 0)
            {
                RetirePreviousSelected();
            }
            // Built after the removal so the first view already hides suppliers that are
            // attending.
            SuppliersToDisplay = new ObservableCollection<CostumerITEM>(SuppliersList);
            SupplierTapped = new Command<CostumerITEM>(SendSupplier);
            SwipeCommand = new Command<CostumerITEM>(PerformSwipeCommand);
            BindingContext = this;
        }

        /// <summary>
        /// Removes a swiped entry from the display and, when a recents list is held, from the stored
        /// recents. When the last entry goes, the preference is set to null instead of storing an
        /// empty JSON array.
        /// </summary>
        private void PerformSwipeCommand(CostumerITEM supplier)
        {
            SuppliersToDisplay.Remove(supplier);
            if (RecentsList == null)
                return;
            RecentsList.Remove(supplier);
            if (RecentsList.Count == 0)
            {
                Preferences.Set("recent_suppliers", null);
            }
            else
            {
                Preferences.Set("recent_suppliers", JsonConvert.SerializeObject(RecentsList));
            }
        }

        void SendSupplier(CostumerITEM supplier)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = $"{AppResources.YouWant} {supplier.Name} {AppResources.toExpense}",
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.NewAttendee,
                OnAction = (confirmed) => {
                    // Declining leaves the attendee list unchanged and the popup open.
                    if (confirmed)
                    {
                        // TypeId 317 is the same value RetirePreviousSelected looks for, so a
                        // supplier added here is left out the next time the popup opens with this
                        // list.
                        CurrentExistList.Add(new AttendeePersonInfo()
                        {
                            PersonId = supplier.ID,
                            TypeId = 317,
                            Name = $"{supplier.Name} ({AppResources.Supplier})",
                            NameAbbreviation = supplier.NameAbbreviation,
                            ImageSource = "ic_userDefault.png",
                            BackgroundColor = Color.DarkRed,
                        });
                        PopupNavigation.Instance.PopAsync(true);
                    }
                }
            });
        }

        /// <summary>
        /// Only attendees with TypeId 317 and a non-null, non-zero PersonId are matched. For each
        /// one, only the first supplier with that ID is removed, so a second entry with the same ID
        /// would still be shown.
        /// </summary>
        void RetirePreviousSelected()
        {
            foreach (var person in CurrentExistList)
            {
                if (person.TypeId == 317)
                {
                    if (person.PersonId != null && person.PersonId != 0)
                    {
                        var supplierItemToRemove = SuppliersList.Where(x => x.ID == person.PersonId).FirstOrDefault();
                        if (supplierItemToRemove != null)
                        {
                            SuppliersList.Remove(supplierItemToRemove);
                        }
                    }
                }
            }

        }

        void Close_Button(System.Object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }


        /// <summary>
        /// Debounces the search: each call cancels the one before, waits 500 ms, and continues only
        /// if no newer keystroke arrived. Typing "ca" then "caf" within half a second filters once,
        /// for "caf".
        /// </summary>
        async void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;
            // Whitespace-only input is treated as empty, which restores the full list.
            if (String.IsNullOrWhiteSpace(searchTerm))
                searchTerm = String.Empty;

            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            await Task.Delay(500);

            if (token.IsCancellationRequested)
                return;

            if (searchTerm != String.Empty)
            {
                // A single character leaves the current list as it is; filtering starts at two
                // characters.
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();
                    // Both sides are lowercased and stripped of diacritics, so the term "cafe"
                    // matches a name containing "Café"; the match is a substring test on the name
                    // only.
                    var filteredSuppliers = await Task.Run(() => SuppliersList.Where(value =>
                        value.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics())).ToList(), token);

                    // The token given to Task.Run only stops a run that has not started yet, so
                    // this check keeps a result that finished after a newer keystroke from
                    // replacing the newer one.
                    if (!token.IsCancellationRequested)
                    {
                        SuppliersToDisplay.Clear();
                        foreach (var item in filteredSuppliers)
                        {
                            SuppliersToDisplay.Add(item);
                        }
                    }
                }
            }
            else
            {
                SuppliersToDisplay.Clear();
                // Assigning a new collection raises PropertyChanged, so the bound list switches to
                // the full reduced list.
                SuppliersToDisplay = new ObservableCollection<CostumerITEM>(SuppliersList);
            }
        }

        #endregion

        #region bindable properties

        ObservableCollection<CostumerITEM> _suppliersToDisplay;
        public ObservableCollection<CostumerITEM> SuppliersToDisplay
        {
            set
            {
                _suppliersToDisplay = value;
                NotifyPropertyChanged();
            }
            get
            {
                return _suppliersToDisplay;
            }
        }

        bool _recentsVisible;
        public bool RecentsVisible
        {
            set
            {
                _recentsVisible = value;
                // The two flags are kept opposite, so setting RecentsVisible to false in the
                // constructor shows the full list. AllListVisible raises its notification before
                // RecentsVisible does.
                AllListVisible = !value;
                NotifyPropertyChanged();
            }
            get
            {
                return _recentsVisible;
            }
        }

        bool _allListVisible;
        public bool AllListVisible
        {
            get
            {
                return _allListVisible;
            }
            set
            {
                _allListVisible = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged impletementation

        /// <summary>
        /// Hides the base event; because the class lists INotifyPropertyChanged again, the
        /// interface maps to this event, so bindings that subscribe through the interface receive
        /// these notifications.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

/*
 * Lets the user pick a customer and add them as an attendee to a collection owned by the caller.
 * The list starts as either the recents list or the full customer list, and customers already
 * present as attendees are removed from it. SourceItems holds the searchable set, and
 * CustomersToDisplay is the bound copy that search and loading refill. Search text is debounced
 * and then matched without regard to accents. "Load more" fetches the full list from the API when
 * none is held yet, broadcasts it, and switches the view from recents to all customers.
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
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.HRM.Expenses;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class PopUpToSelectCostumer : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced on every keystroke: cancelling the previous source makes any older search that
        /// is still waiting or filtering drop its result.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The base set that search filters and that RetirePreviousSelected prunes, as opposed to
        /// CustomersToDisplay, which is what the list shows.
        /// </summary>
        public ObservableCollection<CostumerITEM> SourceItems
        {
            get => _sourceItems;
            set
            {
                _sourceItems = value;
                NotifyPropertyChanged("SourceItems");
            }
        }

        public ObservableCollection<CostumerITEM> CustomersToDisplay
        {
            get => _customersToDisplay; set
            {
                _customersToDisplay = value;
                NotifyPropertyChanged("CustomersToDisplay");
            }
        }

        /// <summary>
        /// Setting this also sets AllListVisible to the opposite value, so the recents and
        /// full-list views switch together.
        /// </summary>
        public bool RecentsVisible
        {
            get => _recentsVisible;
            set
            {
                _recentsVisible = value;
                AllListVisible = !value;
                NotifyPropertyChanged("RecentsVisible");
            }
        }
        public bool AllListVisible
        {
            get => _allListVisible;
            set
            {
                _allListVisible = value;
                NotifyPropertyChanged("AllListVisible");
            }
        }

        ObservableCollection<AttendeePersonInfo> CurrentExistList;
        /// <summary>
        /// Null means the full list is not held yet, which is the condition for LoadMore_Tapped to
        /// call the API.
        /// </summary>
        List<CostumerITEM> CostumersList;
        List<CostumerITEM> RecentsList;
        public Command<CostumerITEM> CustomerTapped { get; }
        public Command<CostumerITEM> SwipeCommand { get; }
        APIServices api;
        CostumersResponse AllCostumers;
        bool _isLoading;
        ObservableCollection<CostumerITEM> _sourceItems;
        ObservableCollection<CostumerITEM> _customersToDisplay;
        bool _recentsVisible;
        bool _allListVisible;

        /// <summary>
        /// currentList must not be null because its Count is read. When recentsList is null,
        /// costumersList is shown directly but is not stored in CostumersList, so a later "load
        /// more" still fetches from the API.
        /// </summary>
        public PopUpToSelectCostumer(List<CostumerITEM> costumersList, ObservableCollection<AttendeePersonInfo> currentList, List<CostumerITEM> recentsList)
        {
            InitializeComponent();
            api = new APIServices();
            if (recentsList != null)
            {
                RecentsList = recentsList;
                SourceItems = new ObservableCollection<CostumerITEM>(RecentsList);
                RecentsVisible = true;
                if (costumersList != null)
                {
                    CostumersList = costumersList;
                }
            }
            else
            {
                SourceItems = new ObservableCollection<CostumerITEM>(costumersList);
                RecentsVisible = false;
            }
            CurrentExistList = currentList;
            // Pruning must happen before the copy into CustomersToDisplay, or customers already
            // added would still be shown.
            if (CurrentExistList.Count > 0)
            {
                RetirePreviousSelected();
            }
            CustomersToDisplay = new ObservableCollection<CostumerITEM>(SourceItems);
            CustomerTapped = new Command<CostumerITEM>(SendCustomer);
            SwipeCommand = new Command<CostumerITEM>(PerformSwipeCommand);
            // Binding to the page itself lets the XAML reach these properties and both commands.
            BindingContext = this;
        }

        /// <summary>
        /// Removes the swiped customer from the shown list and the recents, then saves the
        /// remaining recents as JSON under "recent_customers", or sets that key to null once none
        /// remain.
        /// </summary>
        void PerformSwipeCommand(CostumerITEM customer)
        {
            CustomersToDisplay.Remove(customer);
            RecentsList.Remove(customer);
            if (RecentsList.Count == 0)
            {
                Preferences.Set("recent_customers", null);
            }
            else
            {
                Preferences.Set("recent_customers", JsonConvert.SerializeObject(RecentsList));
            }
        }

        /// <summary>
        /// Only attendees whose type is Customer count. For example, a Customer attendee with
        /// PersonId 7 removes the first SourceItems entry with ID 7, while an attendee of another
        /// type with the same id removes nothing.
        /// </summary>
        void RetirePreviousSelected()
        {
            foreach (var person in CurrentExistList)
            {
                if (person.TypeId == (int)AttendeeType.Customer)
                {
                    var Contact = SourceItems.Where(x => x.ID == person.PersonId).FirstOrDefault();
                    if (Contact != null)
                    {
                        SourceItems.Remove(Contact);
                    }
                }
            }
        }

        /// <summary>
        /// If the user answers no, nothing happens. If yes, the attendee is added with the
        /// localized customer suffix, a default image and a fixed colour, and the popup closes.
        /// </summary>
        void SendCustomer(CostumerITEM customer)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.YouWant + " " + customer.Name + " " + AppResources.toExpense,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.NewAttendee,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        CurrentExistList.Add(
                            new AttendeePersonInfo
                            {
                                PersonId = customer.ID,
                                TypeId = (int)AttendeeType.Customer,
                                Name = customer.Name + " (" + AppResources.Customer + ")",
                                NameAbbreviation = customer.NameAbbreviation,
                                ImageSource = "ic_userDefault.png",
                                BackgroundColor = Color.FromHex("#00509F")
                            }
                            );
                        PopupNavigation.Instance.PopAsync();
                    }
                }
            });
        }

        void Close_Button(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Text that is only whitespace is treated as empty, which restores the full SourceItems.
        /// </summary>
        async void SearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            // Waits 500 ms. If another keystroke arrived in that time, its handler has cancelled
            // this token and this call stops without touching the list.
            await Task.Delay(500);
            if (token.IsCancellationRequested)
                return;

            if (searchTerm != string.Empty)
            {
                // A single character does not filter, and the list keeps whatever it showed
                // before.
                if (searchTerm.Count() > 1)
                {
                    // search
                    searchTerm = searchTerm.ToLowerInvariant();

                    // Names are lowercased, trimmed and stripped of diacritics, and the term is
                    // lowercased and stripped as well. So "jose" matches "José Pérez".
                    var filtered = await Task.Run(() =>
                    {
                        return SourceItems
                            .Where(value => value.Name.ToLowerInvariant().Trim()
                            .RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                            .ToList();
                    }, token);

                    //  Cancel the search if the user continued typing after what they typed was computed
                    if (token.IsCancellationRequested)
                        return;
                    // Refills the existing collection in place, while the empty-search branch
                    // assigns a new collection, which raises CustomersToDisplay's change
                    // notification.
                    CustomersToDisplay.Clear();
                    foreach (var val in filtered)
                        CustomersToDisplay.Add(val);
                }
            }
            else
            {
                // back to full list
                CustomersToDisplay.Clear();
                CustomersToDisplay = new ObservableCollection<CostumerITEM>(SourceItems);
            }
        }

        async void LoadMore_Tapped(object sender, EventArgs e)
        {
            // Prevents a second tap from starting another load while the loading dialog is up.
            if (_isLoading)
            {
                return;
            }
            _isLoading = true;
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);
            // The API is called only when no full list is held, so later taps reuse the list built
            // on the first one.
            if (CostumersList == null)
            {
                try
                {
                    AllCostumers = await api.GetCostumers(null);
                }
                catch (Exception ex)
                {
                    // On failure this popup is closed, the no-connection popup is shown, and the
                    // exception is reported to App Center.
                    await PopupNavigation.Instance.PopAsync();
                    UserDialogs.Instance.HideLoading();
                    PopUpNoConnection errorPop = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(errorPop);
                    Crashes.TrackError(ex);
                }
                finally
                {
                    // The finally block runs even after an exception, so the list is built only if
                    // AllCostumers holds a response.
                    if (AllCostumers != null)
                    {
                        CostumersList = new List<CostumerITEM>();
                        foreach (var c in AllCostumers.Contacts)
                        {
                            // Keeps contacts whose Inactive text equals "false" exactly. For
                            // example, first name "Ana" with an empty last name gives the Name
                            // "Ana " and the abbreviation "A".
                            if(c.Inactive.Equals("false"))
                            {
                                CostumersList.Add(new CostumerITEM
                                {
                                    ID = c.Id,
                                    Name = (string.IsNullOrEmpty(c.FirstName) ? string.Empty : c.FirstName) + " " + (string.IsNullOrEmpty(c.LastName) ? string.Empty : c.LastName),
                                    Plant = c.Plant,
                                    Group = c.Group,
                                    NameAbbreviation = (string.IsNullOrEmpty(c.FirstName) ? string.Empty : c.FirstName.Substring(0, 1)) + (string.IsNullOrEmpty(c.LastName) ? string.Empty : c.LastName.Substring(0, 1))
                                });
                            }
                        }
                        // Broadcasts the built list under "ReadCustomersList" so that subscribers
                        // can store it.
                        MessagingCenter.Send<List<CostumerITEM>>(CostumersList, "ReadCustomersList");
                    }
                }
            }
            // Switches to the full list by rebuilding SourceItems, pruning existing attendees
            // again, copying into CustomersToDisplay and hiding recents.
            if (CostumersList != null)
            {

                CustomersToDisplay.Clear();
                SourceItems.Clear();
                SourceItems = new ObservableCollection<CostumerITEM>(CostumersList);
                if (CurrentExistList != null)
                {
                    RetirePreviousSelected();
                }
                CustomersToDisplay = new ObservableCollection<CostumerITEM>(SourceItems);
                RecentsVisible = false;
                await Task.Delay(100);
            }
            await Task.Delay(100);
            // Resetting the flag and hiding the dialog happen at the end of both the fetched and
            // the reused paths.
            _isLoading = false;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Raises PropertyChanged for the given name. The setters above pass their names explicitly
        /// rather than relying on CallerMemberName.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}

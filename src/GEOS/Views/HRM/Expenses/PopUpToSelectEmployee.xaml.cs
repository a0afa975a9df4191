/*
 * A popup page for choosing one employee to add as an attendee to a shared attendee collection. It
 * opens on a recents list when one is passed in, otherwise on the full employee list. A tap asks
 * for confirmation, appends the employee to the caller's collection and closes the popup.
 * Employees already present as employee-type attendees are removed from the choices. A debounced,
 * accent-insensitive name search filters SourceItems into EmployeesToDisplay, and "load more"
 * fetches and caches the full list once before switching views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.HRM.Expenses;
using GEOS.Views.HRM;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToSelectEmployee : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Full employee list, either passed in with a recents list or fetched once in
        /// LoadMore_Tapped and reused on later taps.
        /// </summary>
        List<EmployeeITEM> EmployeesList;
        /// <summary>
        /// The caller's attendee collection; confirmed picks are appended to it, so the caller sees
        /// the addition after the popup closes.
        /// </summary>
        ObservableCollection<AttendeePersonInfo> CurrentExistList;
        /// <summary>
        /// Copies of the recents; swiping removes entries here and writes the remainder back to
        /// Preferences.
        /// </summary>
        List<EmployeeITEM> RecentsList;
        readonly APIServices api;
        EmployeesResponse AllEmployees;
        /// <summary>
        /// Employee id left out when the full list is built from the API response.
        /// </summary>
        int EmployeeID;
        readonly bool OpenedFromExpenses;
        /// <summary>
        /// Re-entry guard so overlapping "load more" taps do not start a second fetch.
        /// </summary>
        bool _isLoading;
        #endregion

        #region Public Members

        /// <summary>
        /// Bound to item taps; runs SendEmployee.
        /// </summary>
        public Command<EmployeeITEM> EmployeeTapped { get; }
        /// <summary>
        /// Bound to the swipe action; runs PerformSwipeCommand.
        /// </summary>
        public Command<EmployeeITEM>  SwipeCommand { get; }
        /// <summary>
        /// The current pool of choices (recents or full list); search always filters this, never
        /// EmployeesToDisplay.
        /// </summary>
        ObservableCollection<EmployeeITEM> _sourceItems;
        public ObservableCollection<EmployeeITEM> SourceItems
        {
            get
            {
                return _sourceItems;
            }
            set
            {
                _sourceItems = value;
                NotifyPropertyChanged("SourceItems");
            }
        }

        ObservableCollection<EmployeeITEM> _employeesToDisplay;

        /// <summary>
        /// What the list actually shows: a copy of SourceItems, or the latest search result.
        /// </summary>
        public ObservableCollection<EmployeeITEM> EmployeesToDisplay
        {
            get
            {
                return _employeesToDisplay;
            }

            set
            {
                _employeesToDisplay = value;
                NotifyPropertyChanged("EmployeesToDisplay");
            }
        }

        bool _recentsVisible;

        public bool RecentsVisible
        {
            get
            {
                return _recentsVisible;
            }

            set
            {
                _recentsVisible = value;
                // Keeps the two list flags opposite whenever the view is switched through this
                // property.
                AllListVisible = !value;
                NotifyPropertyChanged("RecentsVisible");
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
                NotifyPropertyChanged("AllListVisible");
            }
        }
        #endregion

        #region Constructor
        public PopUpToSelectEmployee(List<EmployeeITEM> employeesList, ObservableCollection<AttendeePersonInfo> currentList, List<EmployeeITEM> recentsList, int employeeID, bool openedFromExpenses)
        {
            InitializeComponent();
            api = new APIServices();
            EmployeeID = employeeID;
            OpenedFromExpenses = openedFromExpenses;

            if (recentsList != null)
            {
                // Recents are rebuilt as new items with the photo source derived from Code, so the
                // swipe removals below work on these same instances.
                RecentsList = new List<EmployeeITEM>();

                foreach (EmployeeITEM employeeITEM in recentsList)
                {
                    RecentsList.Add(new EmployeeITEM
                    {
                        ID = employeeITEM.ID,
                        Name = employeeITEM.Name,
                        Plant = employeeITEM.Plant,
                        NameAbbreviation = employeeITEM.NameAbbreviation,
                        Code = employeeITEM.Code,
                        PhotoSource = new UriImageSource { Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + employeeITEM.Code + ".png"), CacheValidity = TimeSpan.FromHours(1) }
                    });
                }
                // Swipe removal matches by reference, which holds because SourceItems and then
                // EmployeesToDisplay are filled from the same RecentsList objects.
                SourceItems = new ObservableCollection<EmployeeITEM>(RecentsList);
                RecentsVisible = true;

                // EmployeesList is kept only here; when it stays null, LoadMore_Tapped fetches it.
                if (employeesList != null)
                {
                    EmployeesList = employeesList;
                }
            }
            else
            {
                SourceItems = new ObservableCollection<EmployeeITEM>(employeesList);
                RecentsVisible = false;
            }

            CurrentExistList = currentList;

            // currentList must not be null, as its Count is read directly here.
            if (CurrentExistList.Count > 0)
            {
                RetirePreviousSelected();
            }

            // Built after RetirePreviousSelected so employees already chosen are not shown.
            EmployeesToDisplay = new ObservableCollection<EmployeeITEM>(SourceItems);

            EmployeeTapped = new Command<EmployeeITEM>(SendEmployee);
            SwipeCommand = new Command<EmployeeITEM>(PerformSwipeCommand);

            BindingContext = this;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Removes a recent from the view and the stored recents; when none remain, null is stored
        /// under the key, otherwise the remaining list as JSON.
        /// </summary>
        private void PerformSwipeCommand(EmployeeITEM employee)
        {
            EmployeesToDisplay.Remove(employee);
            RecentsList.Remove(employee);
            if (RecentsList.Count == 0)
            {
                Preferences.Set("recent_employees", null);
            }
            else
            {
                Preferences.Set("recent_employees", JsonConvert.SerializeObject(RecentsList));
            }
        }

        /// <summary>
        /// For each employee-type attendee, removes the first choice with a matching ID; other
        /// attendee types are ignored.
        /// </summary>
        private void RetirePreviousSelected()
        {
            foreach (AttendeePersonInfo person in CurrentExistList)
            {
                if (person.TypeId == (int)AttendeeType.Employee)
                {
                    EmployeeITEM existingEmployee = SourceItems.Where(x => x.ID == person.PersonId).FirstOrDefault();

                    if (existingEmployee != null)
                    {                      
                        SourceItems.Remove(existingEmployee);
                    }
                }
            }
        }

        /// <summary>
        /// Debounced filter: each keystroke cancels the previous wait, and only the last change
        /// after a 500 ms pause filters. Whitespace-only text counts as empty and restores every
        /// SourceItems entry.
        /// </summary>
        async public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // Cancelling before replacing the source makes any earlier call still waiting or
            // filtering stop at its token checks.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;
            await Task.Delay(500);
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (searchTerm != string.Empty)
            {
                // A single character leaves the displayed list as it is; filtering starts at two
                // characters.
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();

                    // Both sides are lowercased and stripped of diacritics, and names are trimmed.
                    // For example "jo" matches "José" because "josé" becomes "jose", which
                    // contains "jo".
                    List<EmployeeITEM> list = await Task<List<EmployeeITEM>>.Run(() => SourceItems.Where(value => value.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                                                  .ToList(), token);
                    // A newer keystroke may have arrived while filtering ran, so the stale result
                    // is dropped.
                    if (!token.IsCancellationRequested)
                    {
                        EmployeesToDisplay.Clear();
                        foreach (EmployeeITEM expense in list)
                        {
                            EmployeesToDisplay.Add(expense);
                        }
                    }
                }
            }
            else
            {
                EmployeesToDisplay.Clear();
                // A new collection replaces the old one, and the property setter notifies the
                // bound list.
                EmployeesToDisplay = new ObservableCollection<EmployeeITEM>(SourceItems);
            }
        }

        void SendEmployee(EmployeeITEM employee)
        {            
            // The message and title carry the expense wording only when opened from expenses;
            // otherwise the title is empty.
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.YouWant + " " + employee.Name + (OpenedFromExpenses ? " " + AppResources.toExpense + "?" : "?"),
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = OpenedFromExpenses ? AppResources.NewAttendee : "",
                OnAction = (confirmed) => {
                    if (confirmed)
                    {
                        // The attendee is built from the tapped item with employee type and a
                        // transparent background, then the popup closes; declining leaves
                        // everything unchanged.
                        CurrentExistList.Add(new AttendeePersonInfo
                        {
                            PersonId = employee.ID,
                            TypeId = (int)AttendeeType.Employee,
                            Name = employee.Name,
                            NameAbbreviation = employee.NameAbbreviation,
                            ImageSource = employee.PhotoSource,
                            BackgroundColor = Color.Transparent,
                            Email = employee.Email
                        });
                        PopupNavigation.Instance.PopAsync();                        
                    }
                }
            });

        }

        private void Close_Button(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Loads the full list on first use, then shows it in place of recents, minus employees
        /// already chosen.
        /// </summary>
        async private void LoadMore_Tapped(object sender, EventArgs e)
        {
            if (_isLoading)
            {
                return;
            }
            _isLoading = true;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Short yield after showing the loading dialog, before the request starts.
            await Task.Delay(50);
            if (EmployeesList == null)
            {
                try
                {
                    AllEmployees = await api.GetEmployees(null, null, true).ConfigureAwait(true);
                }
                catch (Exception exe)
                {
                    // On failure the popup closes and a no-connection popup is shown instead; the
                    // finally block still runs, but EmployeesList is built only if AllEmployees
                    // holds a response.
                    await PopupNavigation.Instance.PopAsync();
                    UserDialogs.Instance.HideLoading();

                    PopUpNoConnection pop = new PopUpNoConnection(null, null, exe);

                    await PopupNavigation.Instance.PushAsync(pop);

                    Crashes.TrackError(exe);
                }
                finally
                {
                    if (AllEmployees != null)
                    {
                        EmployeesList = new List<EmployeeITEM>();
                        foreach (ListActive item in AllEmployees.ListActive)
                        {
                            // The employee matching EmployeeID is left out of the list.
                            if (item.Id != EmployeeID)
                            {
                                EmployeesList.Add(new EmployeeITEM
                                {
                                    ID = item.Id,
                                    Name = item.FirstName + " " + item.LastName,
                                    Plant = item.Location,
                                    NameAbbreviation = item.FirstName.Substring(0, 1) + item.LastName.Substring(0, 1),
                                    Code = item.Code,
                                    PhotoSource = new UriImageSource { Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + item.Code + ".png"), CacheValidity = TimeSpan.FromHours(1) }
                                });
                            }
                        }

                        if (EmployeesList != null && EmployeesList.Count > 0)
                        {
                            // Shares the built list through MessagingCenter under
                            // "ReadEmployeesList".
                            MessagingCenter.Send(EmployeesList, "ReadEmployeesList");
                        }
                    }
                }
            }

            if (EmployeesList != null)
            {
                EmployeesToDisplay.Clear();
                SourceItems.Clear();
                // The whole list replaces the recents as the search source, so later searches
                // cover every employee.
                SourceItems = new ObservableCollection<EmployeeITEM>(EmployeesList);

                if (CurrentExistList != null)
                {
                    RetirePreviousSelected();
                }

                EmployeesToDisplay = new ObservableCollection<EmployeeITEM>(SourceItems);
                // Switches to the full-list view; through the setter this also turns
                // AllListVisible on.
                RecentsVisible = false;
                await Task.Delay(100);
            }
            await Task.Delay(100);
            // The guard is cleared and the dialog hidden on every path, including when no list
            // could be loaded.
            _isLoading = false;
            UserDialogs.Instance.HideLoading();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass their names explicitly; the caller-name default applies only when none
        /// is given.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created up front so the first search call has a source to cancel.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    }

}

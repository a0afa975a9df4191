/*
 * Loads the services visible to the signed-in user and exposes bindable state for the services
 * page. OnAppearing reads the user type from the app resources and picks one of three API reads,
 * or none for an unknown type. It then builds a PermisoManager from the loaded list, and assigning
 * that manager copies its DrawerIsEnable flag into this view model. Every bindable property setter
 * raises PropertyChanged with its own name, and the commands are created lazily on first access.
 * The page creates this object once, uses it as its binding context and calls OnAppearing each
 * time it appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Input;
using GEOS.Services;
using Xamarin.Forms;
using Diacritics;
using GEOS.Model.System;
using GEOS.Model.TSM.Records;
using GEOS.Services.Localizables;
using GEOS.Services.TSMRelated;
using GEOS.Views.TSM.Services;

namespace GEOS.ViewModels.TSM.Services
{
    /// <summary>
    /// services holds the last API result, which can be null; allServices is the never-null list
    /// handed to PermisoManager.
    /// </summary>
    public class ServicesManagerViewModel : INotifyPropertyChanged
    {
        #region Services & Manager
        // API caller
        private APIService _apiService;

        // Manager of client permissions
        private PermisoManager _permisoManager;
        #endregion

        #region Collections propertys
        // Drawer options
        public IList<string> Options { get; set; }
        #endregion

        #region Collections
        // All services
        private List<CATServices> allServices;

        // All services showed
        private List<CATServices> services;
        #endregion

        #region Properties
        // Titleheader
        private string header = "";
        public string Header {
            get { return header; }
            set {
                header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        // Selected option of drawer
        private int selectedItem = 0;
        public int SelectedItem {
            get { return selectedItem; }
            set {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        // Enable drawer
        private bool drawerIsEnable = true;
        public bool DrawerIsEnable
        {
            get{ return drawerIsEnable; }
            set {
                drawerIsEnable = value;
                OnPropertyChanged(nameof(DrawerIsEnable));
            }
        }

        // Titleheader
        private string dateSelectedServices = "OK  " + DateTime.Now.ToString("dd/MM/yyyy  |  ");
        /// <summary>
        /// The initial text is built once, when the view model is constructed, from the current
        /// date formatted as dd/MM/yyyy between fixed separators.
        /// </summary>
        public string DateSelectedServices
        {
            get { return dateSelectedServices; }
            set
            {
                dateSelectedServices = value;
                OnPropertyChanged(nameof(DateSelectedServices));
            }
        }

        // Flag search bar
        private bool isSearchBarEnabled = true;
        public bool IsSearchBarEnabled
        {
            get { return isSearchBarEnabled; }
            set
            {
                isSearchBarEnabled = value;
                OnPropertyChanged(nameof(IsSearchBarEnabled));
            }
        }

        // actual location
        private Location actualLocation;
        /// <summary>
        /// The API reads in OnAppearing take latitude and longitude from this object, and in this
        /// class it is assigned only in the constructor.
        /// </summary>
        public Location ActualLocation
        {
            get { return actualLocation; }
            set
            {
                actualLocation = value;
                OnPropertyChanged(nameof(ActualLocation));
            }
        }
        /// <summary>
        /// The setter reads value.DrawerIsEnable, so the value must be non-null. It raises no
        /// change notification for itself; the drawer state reaches the UI through the
        /// DrawerIsEnable setter.
        /// </summary>
        public PermisoManager PermisoManager
        {
            get { return _permisoManager; }
            set { 
                _permisoManager = value;
                DrawerIsEnable = _permisoManager.DrawerIsEnable;
            }
        }
        #endregion

        // Constructor
        public ServicesManagerViewModel()
        {
            // Instantiate API
            _apiService = new APIService();

            // Build collections
            Options = new List<string> { 
                Strings.Actual,
                Strings.Yesterday,
                Strings.Tomorrow,
                Strings.Today,
                Strings.BeforeYesterday,
                Strings.DayAfterTomorrow,
                Strings.DateDisplay
            };

            // Adviced
            DependencyService.Get<IMToast>().Info(Strings.AdvicePermisosTipo + App.Current.Resources["IDTIPOUSUARIO"].ToString());

            // Created here so the first OnAppearing can read coordinates without a null check.
            ActualLocation = new Location();
        }

        // Performs actions when assigning the context
        public async void OnAppearing()
        {
            
            // Switch by permissions
            switch (Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]))
            {
                // The account id comes from stored settings and falls back to the literal
                // "CUENTAID" when no value is saved.
                case (int)App.Rol.Administrador:
                    try
                    {
                        services = await _apiService.ReadAllServicios(CrossSettings.Current.GetValueOrDefault<String>("CUENTAID", "CUENTAID"), ActualLocation.latitude, ActualLocation.longitude);
                    }
                    catch (Exception)
                    {
                        // On failure, services keeps the value it already had, so a later
                        // appearance reuses the previous list; on the first appearance it is still
                        // null and the null check below substitutes an empty list.
                        DependencyService.Get<IMToast>().LongAlert(Strings.Error);
                    }

                    if (services != null)
                        allServices = services;
                    else
                        allServices = new List<CATServices>();

                    // This is built from the full unfiltered list, and assigning it updates
                    // DrawerIsEnable.
                    PermisoManager = new PermisoManager(Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]), Convert.ToInt32(App.Current.Resources["IDPERFILUSUARIO"]), allServices);
                    break;
                // These four roles share one API read, which also sends the user type and profile
                // ids so the server can scope the results.
                case (int)App.Rol.Coordinador:
                case (int)App.Rol.Técnico:
                case (int)App.Rol.Responsables:
                case (int)App.Rol.Supervisor:
                    try
                    {
                        services = await _apiService.ReadSupervisorServicios(CrossSettings.Current.GetValueOrDefault<String>("CUENTAID", "CUENTAID"), Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]), Convert.ToInt32(App.Current.Resources["IDPERFILUSUARIO"]), ActualLocation.latitude, ActualLocation.longitude);
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMToast>().LongAlert(Strings.Error);
                    }

                    if (services != null)
                        allServices = services;
                    else
                        allServices = new List<CATServices>();

                    PermisoManager = new PermisoManager(Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]), Convert.ToInt32(App.Current.Resources["IDPERFILUSUARIO"]), allServices);
                    break;
                // Clients use their own read with the same arguments as the supervisor-type roles.
                case (int)App.Rol.Cliente:
                    try
                    {
                        services = await _apiService.ReadClienteServicios(CrossSettings.Current.GetValueOrDefault<String>("CUENTAID", "CUENTAID"), Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]), Convert.ToInt32(App.Current.Resources["IDPERFILUSUARIO"]), ActualLocation.latitude, ActualLocation.longitude);
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMToast>().LongAlert(Strings.Error);
                    }

                    if (services != null)
                        allServices = services;
                    else
                        allServices = new List<CATServices>();

                    PermisoManager = new PermisoManager(Convert.ToInt32(App.Current.Resources["IDTIPOUSUARIO"]), Convert.ToInt32(App.Current.Resources["IDPERFILUSUARIO"]), allServices);
                    break;
                // An unrecognised user type makes no API call; it gets an empty list and a
                // parameterless PermisoManager.
                default:
                    // Return empty list
                    allServices = new List<CATServices>(new CATServices[] { });
                    PermisoManager = new PermisoManager();
                    break;
            }
        }

        /// <summary>
        /// Returns the same instance as the PermisoManager property; it is null until OnAppearing
        /// has run once.
        /// </summary>
        public PermisoManager GetPermisoManager()
        {
            return _permisoManager;
        }

        #region Events
        // Search text change
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool searched = false;
            // A null NewTextValue, as raised when the page sets the search text to null, stops the
            // handler before any further work.
            bool notNull = e.NewTextValue != null;
            string newSearch = e.NewTextValue != null ? notNull ? e.NewTextValue : null : null;
            if (newSearch != null)
            {
                // The list to assign has at least 1 result
                if (services != null && services.Count > 0)
                {
                    // searched records whether any text is present; an empty string counts as no
                    // search.
                    if (newSearch.Length > 0)
                        searched = true;
                    else
                        searched = false;

                    // The text is normalised for case- and accent-insensitive matching, for
                    // example "Café" becomes "CAFE" after ToUpper and RemoveDiacritics.
                    string textSearch = newSearch.ToUpper().RemoveDiacritics();
                }
            }
        }
        #endregion

        #region Commands
        // Drawer view front opening command
        private ICommand openDrawerFront;
        public ICommand OpenDrawerFront
        {
            get
            {
                // The ?? assignment creates the command on the first get and returns that same
                // instance on every later get.
                return openDrawerFront ?? (openDrawerFront = new Command(async () =>
                {

                }));
            }
        }

        // Drawer view back opening command
        private ICommand openDrawerBack;
        public ICommand OpenDrawerBack
        {
            get
            {
                return openDrawerBack ?? (openDrawerBack = new Command(async () =>
                {

                }));
            }
        }

        // Send date
        private ICommand sendServicesToNewReport;
        /// <summary>
        /// The page binds this to its report toolbar button.
        /// </summary>
        public ICommand SendServicesToNewReport {
            get {
                return sendServicesToNewReport ?? (sendServicesToNewReport = new Command(async () => {
                    // Each run pushes a fresh NuevoReporte onto the main page's navigation stack,
                    // and no data from this view model is passed to it.
                    await App.Current.MainPage.Navigation.PushAsync(new NuevoReporte());
                }));
            }
        }
        #endregion

        #region PropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no explicit name, CallerMemberName supplies the calling member's name; the setters
        /// here pass nameof explicitly instead.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local keeps it from becoming null between the check and the
            // Invoke if the last subscriber detaches.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

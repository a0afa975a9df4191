/*
 * Drives the PCM landing page: it shows the impersonation banner, loads the plant picker once and
 * offers four navigation commands. On appearing it reads the impersonation flags from Preferences
 * and, while no company data is held, loads companies from the API. Companies whose business type
 * id is 285 go into PlantsList, and the plant whose abbreviation is stored under
 * "PreferedPlant_PCM" is selected. Choosing another plant writes its abbreviation and flag name
 * back to Preferences, where StructuresCatalogueViewModel reads the abbreviation to request
 * prices. Each command shows a loading dialog and navigates through Shell to a catalogue route,
 * leaving the dialog open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GEOS.ViewModels.PCM
{
    public class PCMpageViewModel : BaseViewModel
    {
        #region services
        APIServices api;
        #endregion

        #region save companies info
        /// <summary>
        /// Stays null until a request succeeds, and OnAppearing uses that null as its "not loaded
        /// yet" test.
        /// </summary>
        CompaniesModel AllCompanies;
        #endregion

        #region picker of plants objects
        private ObservableCollection<CompaniesItem> _plantsList;
        private CompaniesItem _selectedPlant;
        #endregion

        #region go arctoors and products
        Command go_Products_Articles;
        #endregion

        #region texts
        private string _productsText;       
        #endregion

        #region go to lists of each type of module
        Command go_Modules;
        Command go_Structures;
        Command go_Components;
        #endregion

        public PCMpageViewModel()
        {
            ProductsText = AppResources.Products.ToUpper();
            api = new APIServices();
            PlantsList = new ObservableCollection<CompaniesItem>();

        }

        #region methods

        /// <summary>
        /// The impersonation state is re-read on every appearance, so the banner follows the latest
        /// stored value, while plants load only while AllCompanies is null.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " "+ Preferences.Get("ImpersonateUser", "");
            }
            // A failed request leaves AllCompanies null, so the load is retried on the next
            // appearance. A successful one stops further loads, even when it returned no
            // companies.
            if (AllCompanies == null)
            {
                await LoadPlants();
            }
        }

        private async Task LoadPlants()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Awaiting briefly after ShowLoading yields control so the dialog can be shown before
            // the request starts.
            await Task.Delay(50);
            try
            {
                AllCompanies = await api.CompaniesInfo();
            }
            catch(Exception ex)
            {
                // The error popup is pushed before the crash report is sent, and the finally block
                // then hides the loading dialog.
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // HideLoading is called after this branch, so the loading dialog is also hidden
                // after a failure or an empty company list.
                if(AllCompanies != null && AllCompanies.Companies.Count>0)
                {
                    //only the °approved" plants have the general catalogue
                    foreach (var company in AllCompanies.Companies)
                    {
                        // PlantsList is appended to without being cleared; because LoadPlants runs
                        // only while AllCompanies is null, this loop fills it once per view-model
                        // instance. The flag name is the prefix plus the code as given, so "ES"
                        // becomes "flag_ES".
                        if (company.BusinessType.Id == 285)
                        {
                            //do it this way, to ignore everything else
                            PlantsList.Add(new CompaniesItem()
                            {
                                Abbreviation = company.Abbreviation,
                                Country = company.Country,
                                CountryISO2 = "flag_" + company.CountryISO2
                            }) ;
                        }
                    }

                    // No plant is selected when none has the stored abbreviation (default "EAES"),
                    // for example when the saved plant is not among the filtered ones; if several
                    // match, the first is taken.
                    SelectedPlant = PlantsList.FirstOrDefault(w => w.Abbreviation.Equals(Preferences.Get("PreferedPlant_PCM", "EAES")));
                }
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Navigation is skipped while GetBusyStatus reports Busy. Otherwise the loading dialog is
        /// shown and left open, since nothing here hides it after GoToAsync.
        /// </summary>
        async void PerformGo_Products_Articles()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                #region Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                #endregion

                await Shell.Current.GoToAsync("ArticlesCataloguePage");
            }
        }       

        /// <summary>
        /// Same pattern as PerformGo_Products_Articles, going to the modules catalogue route; the
        /// structures and components handlers below differ only in their route.
        /// </summary>
        async void PerformGo_Modules()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                #region Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                #endregion

                await Shell.Current.GoToAsync("ModulesCataloguePage");
            }
        }

        async void PerformGo_Structures()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                #region Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                #endregion

                await Shell.Current.GoToAsync("StructuresCataloguePage");
            }
        }

        async void PerformGo_Components()
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                #region Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
                #endregion

                await Shell.Current.GoToAsync("ComponentsCataloguePage");
            }
        }
        #endregion

        #region picker of plants object
        public ObservableCollection<CompaniesItem> PlantsList
        {
            get { return _plantsList; }
            set { SetProperty(ref _plantsList, value); }
        }
        /// <summary>
        /// The plant is stored only when it differs from the saved abbreviation, which defaults to
        /// "EAES". For example, with nothing saved, picking "EAES" writes nothing, so
        /// "PreferedPlantCountryFlag_PCM" stays unset. A null value is accepted but leaves
        /// Preferences unchanged.
        /// </summary>
        public CompaniesItem SelectedPlant
        {
            get { return _selectedPlant; }
            set
            {
                SetProperty(ref _selectedPlant, value);
                if (value != null)
                {
                    // When LoadPlants restores the saved plant, the abbreviations already match,
                    // so this check stops that selection from writing again.
                    if(!Preferences.Get("PreferedPlant_PCM","EAES").Equals(value.Abbreviation))
                    {
                        Preferences.Set("PreferedPlant_PCM", SelectedPlant.Abbreviation);
                        Preferences.Set("PreferedPlantCountryFlag_PCM", SelectedPlant.CountryISO2);                        
                    }
                }
                
            }
        }
        #endregion

        #region go arctoors and products
        /// <summary>
        /// The command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand Go_Products_Articles => go_Products_Articles ?? (go_Products_Articles = new Command(PerformGo_Products_Articles));
        #endregion

        #region texts
        public string ProductsText
        {
            get { return _productsText; }
            set { SetProperty(ref _productsText, value); }
        }        
        #endregion

        #region go to lists of each type of modules
        public ICommand Go_Modules => go_Modules ?? (go_Modules = new Command(PerformGo_Modules));
        public ICommand Go_Structures => go_Structures ?? (go_Structures = new Command(PerformGo_Structures));
        public ICommand Go_Components => go_Components ?? (go_Components = new Command(PerformGo_Components));
        #endregion
    }
}

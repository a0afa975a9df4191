/*
 * Loads the structures catalogue (template id 24) together with sale prices for the plant and
 * currency stored in Preferences. It fills in each structure's translated name, description, first
 * image and base-price label, then sorts the list by name and shows it. AllStructures keeps the
 * full sorted list. SearchBar_TextChanged edits StructuresToDisplay in place against it and
 * refreshes CountStructures. Tapping a structure serializes it without its image and navigates to
 * "ModulesDrawerManager" with the JSON as a query value. When either response is missing, it shows
 * an error popup and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GEOS.ViewModels.PCM.Structures
{
    public class StructuresCatalogueViewModel : BaseViewModel
    {
        #region services
        APIServices api;
        #endregion

        #region save structures 
        /// <summary>
        /// Also serves as the "already loaded" flag that OnAppearing checks before loading.
        /// </summary>
        ModulesListResponse StructuresListResponse;
        ModulesPricesResponse ModulesPricesResponse;
        List<ModuleClass> AllStructures;
        #endregion

        #region booleans to do visible or not
        private bool _isVisible;
        #endregion

        #region list of structure by sector
        ObservableCollection<ModuleClass> _structuresToDisplay;
        #endregion

        #region clicks
        Command structureClicked;
        #endregion

        #region counts
        private string _countStructures;
        #endregion


        public StructuresCatalogueViewModel()
        {
            api = new APIServices();

        }

        #region methods
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            if (StructuresListResponse == null)
            {
                // Content stays hidden until LoadStructuresList has filled the list.
                IsVisible = false;
                await LoadStructuresList();
            }

        }

        private async Task LoadStructuresList()
        {
            try
            {
                StructuresListResponse = await api.GetModulesList("24"); //structures
                // Prices are requested for the plant chosen on the PCM page ("EAES" if none) and
                // the stored currency ("EUR" if none).
                ModulesPricesResponse = await api.GetModulesPrices(Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {

                Crashes.TrackError(ex, await SendDataToAppCenter());

                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);

            }
            finally
            {
                // Both responses are needed: the list supplies the items and the prices supply
                // each item's label.
                if (StructuresListResponse != null && ModulesPricesResponse != null)
                {
                    // The language code is worked out once and reused for every later translation.
                    if (string.IsNullOrEmpty(TwoLetterISO))
                        GetTwoLetterISO();
                    foreach (var art in StructuresListResponse.Modules)
                    {
                        // Modules with another template id are not translated, priced or given an
                        // image, but they still go into AllStructures and the displayed list.
                        if (art.Template.Id == 24)
                        {
                            // A module without the chosen language key uses its first available
                            // translation; only the first module was checked.
                            art.NameTranslated = NameInLanguage(art.NameI18N);
                            art.DescriptionTranslated = NameInLanguage(art.DescriptionI18N);
                            art.TemplateTranslated = AppResources.Structures.ToUpper();

                            art.MainImageToDisplay = LoadMainImage(art.Images);
                            // A structure's Code is matched against the price entry's
                            // Module.Reference.
                            art.PriceToDisplay = GetPriceOfStructure(art.Code);
                        }
                    }

                    AllStructures = new List<ModuleClass>(StructuresListResponse.Modules.OrderBy(x => x.NameTranslated));

                    StructuresToDisplay = new ObservableCollection<ModuleClass>(AllStructures);

                    CountStructures = string.Format("{0}: {1}", AppResources.Count, StructuresToDisplay.Count);

                    IsVisible = true;
                }
                else
                {
                    // Without data the page pops back to the previous one.
                    await Shell.Current.GoToAsync("..");
                }
                // Runs on both paths, so a loading dialog left open when this page was reached is
                // closed here.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Takes the first sale-price entry whose module reference equals the given code, then its
        /// first price whose list type is "BPL". It returns the ConvertIsDecimalOrNot text with the
        /// currency symbol appended. If there is no entry, no prices, or no "BPL" price, it returns
        /// "-".
        /// </summary>
        private string GetPriceOfStructure(string reference)
        {
            string priceString = "-";
            var structure = ModulesPricesResponse.SalePrices.Where(x => x.Module.Reference.Equals(reference)).FirstOrDefault();

            if (structure != null && structure.Prices.Count>0)
            {
                foreach (var price in structure.Prices)
                {
                    if (price.PriceList.Type.Equals("BPL")) //Base Price List  
                    {
                        priceString = ConvertIsDecimalOrNot(price.Amount) + price.Currency.Symbol;
                        break;
                    }
                }
            }
            return priceString;
        }

        /// <summary>
        /// The image source is cleared only while serializing, so the JSON carries no image, and is
        /// then restored so the list keeps its thumbnail. The JSON goes through
        /// ReplaceSpecialCharactersToSerialize before it is put into the route's query string.
        /// </summary>
        async void PerformStructureClicked(ModuleClass structure)
        {
            #region also lock the button
            if (GetBusyStatus() != BusyStatus.Busy)
            #endregion
            {
                #region Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                #endregion

                //send main imagesource as nul, doesnt need it in then next page
                var mainImageToDisplay = structure.MainImageToDisplay;
                structure.MainImageToDisplay = null;
                string serializedModule = JsonConvert.SerializeObject(structure);
                structure.MainImageToDisplay = mainImageToDisplay;
                serializedModule = ReplaceSpecialCharactersToSerialize(serializedModule);
                await Shell.Current.GoToAsync($"ModulesDrawerManager?ModuleString={serializedModule}");
            }
        }

        /// <summary>
        /// Returns null for a missing or empty list; otherwise only the first image is used. Its
        /// file name is URL-encoded into the request path, and the source is cached for one hour.
        /// </summary>
        private UriImageSource LoadMainImage(List<ImageModule> ImagesList)
        {
            if (ImagesList == null || ImagesList.Count < 1)
                return null;

            var image = ImagesList[0];
            string url = $"https://api.teltarex.example/GEOS/Images.aspx?filepath=/Images/Counterparts/{image.Id}/{System.Web.HttpUtility.UrlEncode(image.FileName)}";
            UriImageSource imageSource = new UriImageSource()
            {
                Uri = new Uri(url),
                CacheValidity = TimeSpan.FromHours(1)
            };
            return imageSource;
        }

        /// <summary>
        /// take language code
        /// in case there isnt any of the form, we asume it english
        /// </summary>
        private void GetTwoLetterISO()
        {
            // For example, the culture "es-ES" gives "es"; if the first module's NameI18N has no
            // "es" key, the code becomes "en".
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            // This reads Modules[0] only when the module list is not empty.
            if (StructuresListResponse.Modules.Any() && !StructuresListResponse.Modules[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        /// <summary>
        /// A null text is ignored, and blank text restores the full list in sorted order. Other
        /// text keeps the structures whose translated name contains it, ignoring case. Items are
        /// removed and added in place rather than replacing the collection, and re-added items go
        /// to the end. For example, with [A,B,C], a term hiding B shows [A,C], and widening the
        /// term again shows [A,C,B].
        /// </summary>
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //https://stackoverflow.com/questions/34328153/how-to-filter-contacts-in-xamarin-android-app

            string searchTerm = e.NewTextValue;

            if (searchTerm == null)
            {
                return;
            }
                

            if (String.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = String.Empty;
            }
               
            if (searchTerm != String.Empty)
            {
                searchTerm = searchTerm.ToLowerInvariant();

                var filteredModules = AllStructures.Where(structure => structure.NameTranslated.ToLowerInvariant().Contains(searchTerm)).ToList();

                foreach (ModuleClass module in AllStructures)
                {
                    // Membership is compared by Id, so each structure is added back at most once.
                    if (!filteredModules.Any(d => d.Id == module.Id))
                    {
                        StructuresToDisplay.Remove(module);
                    }
                    else if (!StructuresToDisplay.Any(m => m.Id == module.Id))
                    {
                        StructuresToDisplay.Add(module);
                    }
                }
            }
            else
            {
                StructuresToDisplay.Clear();
                foreach (ModuleClass art in AllStructures)
                {
                    StructuresToDisplay.Add(art);
                }
            }

            // The count is refreshed after every search change, including the reset to the full
            // list.
            CountStructures = string.Format("{0}: {1}", AppResources.Count, StructuresToDisplay.Count);
        }
        #endregion

        #region object isVisible
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
        #endregion

        #region object list of structure by sector
        public ObservableCollection<ModuleClass> StructuresToDisplay
        {
            get { return _structuresToDisplay; }
            set { SetProperty(ref _structuresToDisplay, value); }
        }
        #endregion

        #region clicks
        /// <summary>
        /// The generic command passes the tapped ModuleClass straight to PerformStructureClicked.
        /// </summary>
        public ICommand StructureClicked => structureClicked ?? (structureClicked = new Command<ModuleClass>(PerformStructureClicked));
        #endregion

        #region counts

        public string CountStructures
        {
            get { return _countStructures; }
            set { SetProperty(ref _countStructures, value); }
        }
        #endregion
    }
}

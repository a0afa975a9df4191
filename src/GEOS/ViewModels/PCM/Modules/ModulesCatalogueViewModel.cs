/*
 * Builds the module catalogue: it loads the module list, templates and prices once, gives each
 * module its translated texts, first image and price, then groups the active modules into an "All"
 * group followed by one group per translated template name. The three responses and TwoLetterISO
 * are shared by the helper methods, and TwoLetterISO must be set before template names are looked
 * up. SelectedIndex picks which group is marked selected and which group the search box filters in
 * place. Tapping a module sends it as JSON in the query string to the ModulesDrawerManager route.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using GEOS.Models.PCM;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GEOS.ViewModels.PCM.Modules
{
    public class ModulesCatalogueViewModel : BaseViewModel
    {
        APIServices api;

        /// <summary>
        /// Filled together by LoadModulesList, and the catalogue is built only when all three are
        /// non-null; a non-null module list is also what stops OnAppearing from loading again.
        /// </summary>
        ModulesListResponse ModulesListResponse;
        ModulesTemplatesResponse ModulesTemplatesResponse;
        ModulesPricesResponse ModulesPricesResponse;

        public ModulesCatalogueViewModel()
        {
            api = new APIServices();
        }

        /// <summary>
        /// Runs on every appearance to refresh the impersonation label, but starts the network load
        /// only on the first successful one.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
                ImpersonateUser = Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");

            if (ModulesListResponse == null) //Do it only if not done, since we don't need to load this data twice
            {
                // Hides the content until the catalogue has been built and shown.
                IsVisible = false;
                await LoadModulesList();
            }
        }

        async Task LoadModulesList()
        {
            try
            {
                ModulesListResponse = await api.GetModulesList();
                ModulesTemplatesResponse = await api.GetModulesTemplates();
                // The calls run one after another; prices use the stored plant and currency
                // preferences, falling back to the given defaults when they are unset.
                ModulesPricesResponse = await api.GetModulesPrices(Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {
                // On any failure the error is sent to App Center with extra data, then a
                // no-connection popup is shown; the finally block still runs afterwards.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

                var popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
            }
            finally
            {
                // Runs after success and after failure alike, so a partial load (for example
                // templates failed) leads to the back navigation below.
                if (ModulesListResponse != null && ModulesTemplatesResponse != null && ModulesPricesResponse != null)
                {
                    // The language is resolved once, from the first module, and reused for every
                    // module.
                    if (string.IsNullOrEmpty(TwoLetterISO))
                        GetTwoLetterISO();

                    foreach (var module in ModulesListResponse.Modules)
                    {
                        // A module without the chosen language key uses its first available
                        // translation.
                        module.NameTranslated = NameInLanguage(module.NameI18N);
                        module.DescriptionTranslated = NameInLanguage(module.DescriptionI18N);

                        module.TemplateTranslated = ReturnTemplateNameTranslated(module.Template);

                        module.MainImageToDisplay = LoadMainImage(module.Images);

                        module.PriceToDisplay = GetPriceOfModule(module.Code);
                    }

                    // Grouping keys on TemplateTranslated, so it must run after the loop has set
                    // that field on every module.
                    await OrderModules();

                    IsVisible = true;
                }
                else
                {
                    // Goes back to the previous page when any of the three responses is missing.
                    await Shell.Current.GoToAsync("..");
                }

                // Hides the loading dialog on both branches.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Finds the first sale price entry whose module reference equals the code, then takes the
        /// first of its prices with list type "BPL": the formatted amount followed directly by the
        /// currency symbol, so an amount shown as "120" with symbol "€" gives "120€". Returns "-"
        /// when no entry, no prices or no "BPL" price exists.
        /// </summary>
        string GetPriceOfModule(string reference)
        {
            var toReturn = "-";

            var item = ModulesPricesResponse.SalePrices.Where(x => x.Module.Reference.Equals(reference)).FirstOrDefault();

            if (item != null && item.Prices.Count > 0)
            {
                foreach (var priceItem in item.Prices)
                {
                    if (priceItem.PriceList.Type.Equals("BPL"))
                    {
                        toReturn = ConvertIsDecimalOrNot(priceItem.Amount) + priceItem.Currency.Symbol;
                        break;
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Matches the template by id and returns its name in TwoLetterISO; when no template
        /// matches, the untranslated template name is used.
        /// </summary>
        string ReturnTemplateNameTranslated(TemplateModule template)
        {
            var toReturn = ModulesTemplatesResponse.Templates.Where(t => t.IdTemplate == template.Id).FirstOrDefault();

            if (toReturn != null)
                return toReturn.NameI18N[TwoLetterISO];
            else
                return template.Name;
        }

        /// <summary>
        /// Builds a fresh collection: index 0 is "All", then one group per TemplateTranslated in
        /// ascending order, both using the same filter (status "Active" and template id not 24, 27
        /// or 9). For three active modules with templates B, A, B this gives All(3), A(1), B(2).
        /// </summary>
        async Task OrderModules()
        {
            var modulesGrouped = new ObservableCollection<GroupedModulesClass>();

            try
            {
                modulesGrouped.Add(new GroupedModulesClass(Resources.AppResources.All, ModulesListResponse.Modules.Where(m => m.Status.Equals("Active") && m.Template.Id != 24 && m.Template.Id != 27 && m.Template.Id != 9)));

                IEnumerable<IGrouping<string, ModuleClass>> query = ModulesListResponse.Modules.Where(m => m.Status.Equals("Active") && m.Template.Id != 24 && m.Template.Id != 27 && m.Template.Id != 9).GroupBy(m => m.TemplateTranslated).OrderBy(g => g.Key);
                foreach (IGrouping<string, ModuleClass> groupedData in query)
                    modulesGrouped.Add(new GroupedModulesClass(groupedData.Key, groupedData));
            }
            finally
            {
                ModulesByCategory = modulesGrouped;
                // Resetting the field directly skips the setter, so the new collection is never
                // indexed with an old index, and the next line is not ignored as an unchanged
                // value; setting 0 then marks "All" as selected.
                selectedIndex = UnselectedIndex;
                SelectedIndex = 0;

                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Ignored while busy. The loading dialog shown here stays up until the drawer page hides
        /// it after building its view.
        /// </summary>
        private async void PerformModuleClicked(ModuleClass module)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(50);

                // The image source is cleared before serializing so it does not go into the query
                // string; the module shown in the list gets it back right after.
                var mainImageToDisplay = module.MainImageToDisplay;
                module.MainImageToDisplay = null;
                string moduleSerialized = JsonConvert.SerializeObject(module);
                module.MainImageToDisplay = mainImageToDisplay;
                // Pairs with ReplaceSpecialCharactersToDeserialize, which the drawer view model
                // applies after unescaping the query value.
                moduleSerialized = ReplaceSpecialCharactersToSerialize(moduleSerialized);

                await Shell.Current.GoToAsync("ModulesDrawerManager" + "?ModuleString=" + moduleSerialized);
            }
        }

        /// <summary>
        /// Uses only the first image and returns null when the list is null or empty; the file name
        /// is URL-encoded into the image service address and the image is cached for one hour.
        /// </summary>
        UriImageSource LoadMainImage(List<ImageModule> ImagesList)
        {
            if (ImagesList == null || ImagesList.Count < 1) return null;

            ImageModule Image = ImagesList[0];

            return new UriImageSource
            {
                Uri = new Uri(string.Format("https://api.catalogue-images.example/" + "GEOS/Images.aspx?filepath=/Images/Counterparts/{0}/{1}", Image.Id, HttpUtility.UrlEncode(Image.FileName))),
                CacheValidity = TimeSpan.FromHours(1),
            };
        }

        /// <summary>
        /// Takes the language of the current UI culture, e.g. "de-DE" gives "de"; if there are no
        /// modules or the first module has no "de" name, "en" is used instead.
        /// </summary>
        void GetTwoLetterISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!ModulesListResponse.Modules.Any() || !ModulesListResponse.Modules[0].NameI18N.ContainsKey(TwoLetterISO))
                TwoLetterISO = "en"; //If device set in an not supported language, we force english.
        }

        /// <summary>
        /// Filters only the currently selected group. A null text is ignored; blank text restores
        /// the group's full list.
        /// </summary>
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;

            if (searchTerm == null) return;
            if (String.IsNullOrWhiteSpace(searchTerm)) { searchTerm = string.Empty; }

            if (searchTerm != string.Empty)
            {
                searchTerm = searchTerm.ToLowerInvariant();

                // Case-insensitive substring match on the translated name, so "pump" matches
                // "Water Pump".
                var modulesToBeDisplayed = ModulesByCategory[selectedIndex].AllModules.Where(module => module.NameTranslated.ToLowerInvariant().Contains(searchTerm)).ToList();

                // Edits ModulesToDisplay in place by Id instead of replacing it: non-matches are
                // removed and missing matches are appended at the end, so a restored module may
                // appear after modules that stayed.
                foreach (var module in ModulesByCategory[selectedIndex].AllModules)
                {
                    if (!modulesToBeDisplayed.Any(d => d.Id == module.Id))
                        ModulesByCategory[selectedIndex].ModulesToDisplay.Remove(module);
                    else if (!ModulesByCategory[selectedIndex].ModulesToDisplay.Any(m => m.Id == module.Id))
                        ModulesByCategory[selectedIndex].ModulesToDisplay.Add(module);
                }
            }
            else
            {
                ModulesByCategory[selectedIndex].ModulesToDisplay.Clear();
                foreach (var module in ModulesByCategory[selectedIndex].AllModules)
                    ModulesByCategory[selectedIndex].ModulesToDisplay.Add(module);
            }

            // Refreshes the count label of the filtered group in both cases.
            ModulesByCategory[selectedIndex].CountModules = string.Format("{0}: {1}", Resources.AppResources.Count, ModulesByCategory[selectedIndex].ModulesToDisplay.Count);
        }

        bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        /// <summary>
        /// Sentinel meaning no group is selected; the setter and OrderModules skip indexing the
        /// collection while it is set.
        /// </summary>
        const int UnselectedIndex = -1;
        /// <summary>
        /// Clears IsSelected on the old group before the change and sets it on the new one after;
        /// assigning the current value does nothing.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value)
                {
                    return;
                }

                if (selectedIndex != UnselectedIndex)
                {
                    ModulesByCategory[selectedIndex].IsSelected = false;
                }

                SetProperty(ref selectedIndex, value);

                if (selectedIndex != UnselectedIndex)
                {
                    ModulesByCategory[selectedIndex].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Starts unselected so the first assignment of 0 has no previous group to clear.
        /// </summary>
        int selectedIndex = UnselectedIndex;

        ObservableCollection<GroupedModulesClass> _modulesByCategory;
        public ObservableCollection<GroupedModulesClass> ModulesByCategory
        {
            get => _modulesByCategory;
            set
            {
                SetProperty(ref _modulesByCategory, value);
            }
        }

        Xamarin.Forms.Command moduleClicked;
        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public System.Windows.Input.ICommand ModuleClicked => moduleClicked ?? (moduleClicked = new Xamarin.Forms.Command<ModuleClass>(PerformModuleClicked));

    }
}

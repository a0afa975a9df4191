/*
 * Drives a connector catalogue search screen: lookup data is loaded from the API when the screen
 * appears, turned into sorted, localized picker lists, and the user's picks are sent to the server
 * as search criteria. PerformApplyFilter turns the current picks into removable filter items,
 * PerformSearchButton fetches the first page, and PerformLoadMoreCommand fetches further pages
 * from OffSet. MountConnectorsList localizes each returned connector against the cached lookups
 * and appends it to ConnectorsToDisplay, then updates the count text and the load-more flag. A
 * barcode scan sent through MessagingCenter fills Reference and starts a search. User actions
 * return early while the base class reports Busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.CCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.CCM
{
    /// <summary>
    /// Bindable state and commands for the catalogue screen. Most properties are plain SetProperty
    /// wrappers, but several setters also change other properties, so the order of assignments
    /// matters.
    /// </summary>
    public class CCatalogueManagerViewModel : Common.BaseViewModel
    {
        /// <summary>
        /// Responses cached after the first LoadInfo and reused by FillFilters and
        /// MountConnectorsList; ConnectorsInfo holds only the most recent page returned by a search
        /// or load-more call.
        /// </summary>
        APIServices api;
        ConnectorsInfo ConnectorsInfo;
        ConnectorFamilies FamiliesTraslated;
        EnumeratedResponse GendersTranslated;
        EnumeratedResponse ColorsTranslated;
        ManufacturersResponse ManufacturersResponse;

        /// <summary>
        /// The collections are created here so that OnAppearing and the search commands can read
        /// their Count before any data arrives.
        /// </summary>
        public CCatalogueManagerViewModel()
        {   
            api = new APIServices();
            ConnectorsToDisplay = new ObservableCollection<Connector>();
            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);

            // The scanner popup publishes its result under this key. An empty or null result is
            // ignored. Otherwise the result replaces Reference and a search runs on the UI thread,
            // because the message can arrive from another thread.
            MessagingCenter.Subscribe<string>(this, "ScanResultText", (value) =>
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Reference = value;
                        PerformSearchButton();
                    });
                }
            });
        }

        #region <Commands>
        Command searchButton;
        /// <summary>
        /// Each command property builds its Command on first access and returns the same instance
        /// afterwards.
        /// </summary>
        public ICommand SearchButton => searchButton ?? (searchButton = new Command(PerformSearchButton));

        string _reference;
        /// <summary>
        /// Editing the reference hides the current results and clears the error flag, so stale
        /// results are never shown next to a changed search term.
        /// </summary>
        public String Reference
        {
            set
            {
                SetProperty(ref _reference, value);
                if (ConnectorsVisible)
                {
                    ConnectorsVisible = false;
                }
                if(Error_reference) 
                {
                    Error_reference = false;
                }
            }
            get
            {
                return _reference;
            }
        }

        bool _error_reference;
        public bool Error_reference
        {
            set
            {
                SetProperty(ref _error_reference, value);
            }
            get
            {
                return _error_reference;
            }
        }

        string _backgroundColor;
        public string BackgroundColor
        {
            set
            {
                SetProperty(ref _backgroundColor, value);
            }

            get
            {
                return _backgroundColor;
            }
        }

        ObservableCollection<Connector> _connectorsToDisplay;
        public ObservableCollection<Connector> ConnectorsToDisplay
        {
            set
            {
                SetProperty(ref _connectorsToDisplay, value);
            }
            get
            {
                return _connectorsToDisplay;
            }
        }

        bool _connectorsVisible;
        /// <summary>
        /// Besides the flag, this setter switches BackgroundColor: the first value is used while
        /// results are shown and the second while they are hidden.
        /// </summary>
        public bool ConnectorsVisible
        {
            set
            {
                SetProperty(ref _connectorsVisible, value);
                if (value == true)
                {
                    BackgroundColor = "#00ffffff";
                }
                else
                {
                    BackgroundColor = "#F5F5F5";
                }
            }
            get
            {
                return _connectorsVisible;
            }
        }

        Command connectorClicked;
        public ICommand ConnectorClicked => connectorClicked ?? (connectorClicked = new Command<Connector>(PerformConnectorClicked));

        ObservableCollection<EnumeratedItem> _familiesList;
        public ObservableCollection<EnumeratedItem> FamiliesList
        {
            set
            {
                SetProperty(ref _familiesList, value);
            }
            get
            {
                return _familiesList;
            }
        }

        EnumeratedItem _familySelected;
        /// <summary>
        /// Choosing a family always clears the subfamily choice, even when the same family is
        /// chosen again. A null family leaves SubFamiliesList as it is.
        /// </summary>
        public EnumeratedItem FamilySelected
        {
            set
            {
                SetProperty(ref _familySelected, value);
                SubFamilySelected = null;
                if(value != null)
                {
                    // LoadSubFamalies is async void, so this setter returns before the subfamily
                    // list has been rebuilt.
                    LoadSubFamalies(value.Id);
                }
            }
            get
            {
                return _familySelected;
            }
        }

        ObservableCollection<EnumeratedItem> _subFamiliesList;
        public ObservableCollection<EnumeratedItem> SubFamiliesList
        {
            set
            {
                SetProperty(ref _subFamiliesList, value);
            }
            get
            {
                return _subFamiliesList;
            }
        }

        EnumeratedItem _subFamilySelected;
        public EnumeratedItem SubFamilySelected
        {
            set
            {
                SetProperty(ref _subFamilySelected, value);
            }
            get
            {
                return _subFamilySelected;
            }
        }

        ObservableCollection<ColorClass> _colorsList;
        public ObservableCollection<ColorClass> ColorsList
        {
            set
            {
                SetProperty(ref _colorsList, value);
            }
            get
            {
                return _colorsList;
            }
        }

        ColorClass _colorSelected;
        public ColorClass ColorSelected
        {
            set
            {
                SetProperty(ref _colorSelected, value);
            }
            get
            {
                return _colorSelected;
            }
        }

        ObservableCollection<EnumeratedItem> _genderList;
        public ObservableCollection<EnumeratedItem> GenderList
        {
            set
            {
                SetProperty(ref _genderList, value);
            }
            get
            {
                return _genderList;
            }
        }

        EnumeratedItem _genderSelected;
        public EnumeratedItem GenderSelected
        {
            set
            {
                SetProperty(ref _genderSelected, value);
            }
            get
            {
                return _genderSelected;
            }
        }

        ObservableCollection<EnumeratedItem> _manufacturersList;
        public ObservableCollection<EnumeratedItem> ManufacturersList
        {
            set
            {
                SetProperty(ref _manufacturersList, value);
            }
            get
            {
                return _manufacturersList;
            }
        }

        EnumeratedItem _manufacturerSelected;
        public EnumeratedItem ManufacturerSelected
        {
            set
            {
                SetProperty(ref _manufacturerSelected, value);
            }
            get
            {
                return _manufacturerSelected;
            }
        }

        bool? _sealed;
        /// <summary>
        /// The Yes/No label is only updated while SealedRequest is true. A null value leaves the
        /// label unchanged.
        /// </summary>
        public bool? Sealed
        {
            set
            {
                SetProperty(ref _sealed, value);
                // SealedRequest stores its own value before assigning Sealed, so this check
                // already sees the new request state when called from there.
                if(SealedRequest)
                {
                    if(value != null)
                    {
                        if ((bool)value)
                        {
                            LabelSwitchSealed = AppResources.Yes;
                        }
                        else
                        {
                            LabelSwitchSealed = AppResources.No;
                        }
                    }
                }
            }
            get
            {
                return _sealed;
            }
        }

        string _labelSwitchSealed;
        public string LabelSwitchSealed
        {
            set
            {
                SetProperty(ref _labelSwitchSealed, value);
            }
            get
            {
                return _labelSwitchSealed;
            }
        }

        bool _sealedRequested;
        /// <summary>
        /// Turning the request on starts with "sealed = true". Turning it off sets Sealed to null,
        /// so the search sends no sealed criterion.
        /// </summary>
        public bool SealedRequest
        {
            set
            {
                SetProperty(ref _sealedRequested, value);
                if (_sealedRequested)
                {
                    Sealed = true;
                }
                else
                {
                    Sealed = null;
                }
            }
            get
            {
                return _sealedRequested;
            }
        }

        /// <summary>
        /// A null value means the cavity count is not part of the search.
        /// </summary>
        int? _numberCavities;
        public int? NumberCavities
        {
            set
            {
                SetProperty(ref _numberCavities, value);
            }
            get
            {
                return _numberCavities;
            }
        }    

        /// <summary>
        /// Enables the subfamily picker. LoadSubFamalies sets it to true only when the chosen
        /// family yielded at least one subfamily.
        /// </summary>
        bool _subFamaliesEnable;
        public bool SubFamaliesEnable
        {
            set
            {
                SetProperty(ref _subFamaliesEnable, value);
            }
            get
            {
                return _subFamaliesEnable;
            }
        }

        /// <summary>
        /// Holds the applied filters shown to the user. Its Type strings are the keys
        /// PerformRemoveFromFilter switches on. The search itself reads the selected properties,
        /// not this list.
        /// </summary>
        ObservableCollection<FilterBallon> _filtersList;
        public ObservableCollection<FilterBallon> FiltersList
        {
            set
            {
                SetProperty(ref _filtersList, value);
            }
            get
            {
                return _filtersList;
            }
        }

        Command clearFilters;
        public ICommand ClearFilters => clearFilters ?? (clearFilters = new Command(PerformClearFilters));

        /// <summary>
        /// Display text such as "&lt;Count&gt;: 100". A trailing "+" is added or removed by the
        /// IsLoadMoreEnabled setter.
        /// </summary>
        string _countConnectors;

        public string CountConnectors
        {
            set
            {
                SetProperty(ref _countConnectors, value);
            }
            get
            {
                return _countConnectors;
            }
        }

        /// <summary>
        /// Created in the constructor rather than lazily, since it takes the FilterBallon to remove
        /// as its parameter.
        /// </summary>
        public Command<FilterBallon> RemoveFromFilter { get; }

        Command applyFilter;
        public ICommand ApplyFilter => applyFilter ?? (applyFilter = new Command(PerformApplyFilter));

        bool _isRefreshing;
        public bool IsRefreshing
        {
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
            get
            {
                return _isRefreshing;
            }
        }

        Command loadMoreCommand;
        public ICommand LoadMoreCommand => loadMoreCommand ?? (loadMoreCommand = new Command(PerformLoadMoreCommand));

        /// <summary>
        /// Number of connectors already shown. It is passed to the API as the start position of the
        /// next page.
        /// </summary>
        int _offSet;
        public int OffSet
        {
            set
            {
                SetProperty(ref _offSet, value);
            }
            get
            {
                return _offSet;
            }
        }

        /// <summary>
        /// Appends "+" whenever it is set to true, and strips one trailing "+" when set to false.
        /// Example: after MountConnectorsList writes "Count: 100" and a full page enables loading
        /// more, the text becomes "Count: 100+".
        /// </summary>
        bool _isLoadMoreEnabled;
        public bool IsLoadMoreEnabled
        {
            set
            {
                SetProperty(ref _isLoadMoreEnabled, value);

                // The "+" is appended without checking whether one is already there.
                // MountConnectorsList rewrites CountConnectors just before
                // VerifyPermissionToLoadMore sets this flag.
                if (value == true)
                {
                    CountConnectors +="+";
                }
                else
                {
                    if (CountConnectors != null && CountConnectors.EndsWith("+"))
                    {
                        CountConnectors = CountConnectors.Substring(0, CountConnectors.Length - 1);
                    }
                }
            }
            get
            {
                return _isLoadMoreEnabled;
            }
        }

        Command scannerButtonClick;
        public ICommand ScannerButtonClick => scannerButtonClick ?? (scannerButtonClick = new Command(PerformScannerButtonClick));
        #endregion </Commands>

        #region <Methods>
        /// <summary>
        /// Called by the page each time it appears. It refreshes the impersonation banner text and
        /// hides an empty result area. The lookups are fetched only while one of them is still
        /// missing.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            if (ConnectorsToDisplay.Count == 0)
            {
                ConnectorsVisible = false;
            }
            
            // The manufacturers response is not part of this check. Once the three translated
            // lookups exist, they are reused on later appearances.
            if (FamiliesTraslated == null || GendersTranslated == null || ColorsTranslated == null)
            {
                await LoadInfo();
            }
        }

        /// <summary>
        /// Fetches the four lookups in sequence. A failure shows the no-connection popup. The
        /// finally block then decides whether the picker lists can be built or the page must close.
        /// </summary>
        private async Task LoadInfo()
        {
            try
            {
                FamiliesTraslated = await api.GetTranslatedConnectorFamilies();
                // The numeric arguments select which enumeration the API returns. The response is
                // read as Enumerated[0] elsewhere.
                GendersTranslated = await api.GetEnumerated(94);
                ColorsTranslated = await api.GetEnumerated(95);
                ManufacturersResponse = await api.GetManufacturersList();
            }
            catch (Exception ex) 
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // All four lookups must be present. If any one is missing, whether from an
                // exception or a null reply, the screen navigates back instead of building partial
                // filters.
                if (FamiliesTraslated != null && GendersTranslated  != null && ColorsTranslated != null && ManufacturersResponse != null)
                {
                    TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    // The language is checked only against the first family. If that name lacks
                    // the UI language, English is used everywhere. A family or subfamily without
                    // this key shows another of its names; every other NameI18N lookup assumes the
                    // key exists and will throw if it does not. An empty family list throws here.
                    if (!FamiliesTraslated.Families[0].NameI18N.ContainsKey(TwoLetterISO))
                    {
                        TwoLetterISO = "en";
                    }
                    await FillFilters();
                    
                }
                else
                {
                    // ".." pops back to the previous Shell page.
                    await Shell.Current.GoToAsync("..");
                }
                
                // The loading dialog is hidden on both paths, including after the page has
                // navigated away.
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Resets every filter selection, then rebuilds the family, color, gender and manufacturer
        /// lists from the cached responses. Each list is sorted by its display name in the language
        /// chosen by LoadInfo.
        /// </summary>
        private async Task FillFilters()
        {
            try
            {
                // Clears the cavity and sealed filters and empties the subfamily and color lists
                // before refilling. Sealed ends up null through the SealedRequest setter.
                SubFamaliesEnable = false;
                ColorsList = new ObservableCollection<ColorClass>();
                SubFamiliesList = new ObservableCollection<EnumeratedItem>();
                NumberCavities = null;
                SealedRequest = false;

                ObservableCollection<EnumeratedItem> FamiliesUnsorted = new ObservableCollection<EnumeratedItem>();
                foreach (FamilyTranslated familyTranslated in FamiliesTraslated.Families)
                {
                    FamiliesUnsorted.Add(new EnumeratedItem
                    {
                        Id = familyTranslated.Id,
                        Namel18N = NameInLanguage(familyTranslated.NameI18N),
                    });
                }
                // Family names come from NameInLanguage rather than a direct key lookup, so a
                // family missing the current language still gets a name.
                FamiliesList = new ObservableCollection<EnumeratedItem>(FamiliesUnsorted.OrderBy(f => f.Namel18N));

                // Removes entries with Id 0 from the cached response itself, so they are also
                // absent when MountConnectorsList looks up connector colors.
                ColorsTranslated.Enumerated[0].Values.RemoveAll(c => c.Id == 0);

                // Strips a leading "zz" or "z" from each color's name in the current language,
                // writing back into the cached response. "zz" is tested first, so "zzAbc" becomes
                // "Abc" and not "zAbc", while "zAbc" becomes "Abc". Connectors later take these
                // stripped names.
                foreach (Models.Value color in ColorsTranslated.Enumerated[0].Values)
                {
                    if (color.NameI18N[TwoLetterISO].StartsWith("zz"))
                    {
                        color.NameI18N[TwoLetterISO] = color.NameI18N[TwoLetterISO].Substring(2);
                    }else if (color.NameI18N[TwoLetterISO].StartsWith("z"))
                    {
                        color.NameI18N[TwoLetterISO] = color.NameI18N[TwoLetterISO].Substring(1);
                    }
                }

                // Sorting happens after the prefixes are stripped, so the order follows the
                // displayed names.
                foreach (Models.Value color in ColorsTranslated.Enumerated[0].Values.OrderBy(c => c.NameI18N[TwoLetterISO]).ToList())
                {
                    // Id 17 gets the multicolor icon and Id 12 the transparent icon in place of a
                    // color value. HaveColor is false for them. The icon name is also written into
                    // the cached response.
                    if(color.Id == 17 || color.Id == 12)
                    {
                        color.HtmlColor = color.Id == 17 ? "ic_color_multicolor.png" : "ic_color_transparent.png";
                        ColorsList.Add(new ColorClass
                        {
                            Id = color.Id,
                            Name = color.NameI18N[TwoLetterISO],
                            HtmlColor = color.HtmlColor,
                            HaveColor = false,
                            IsTransparentOrMulticolor = true,
                        }) ;
                    }
                    else
                    {
                        ColorsList.Add(new ColorClass
                        {
                            Id = color.Id,
                            Name = color.NameI18N[TwoLetterISO],
                            HtmlColor = color.HtmlColor,
                            HaveColor = true,
                            IsTransparentOrMulticolor = false,
                        });
                    }
                }

                // Gender Id 1 gets the male icon and every other Id gets the female icon. The same
                // rule is used in MountConnectorsList.
                ObservableCollection<EnumeratedItem> GendersUnsorted = new ObservableCollection<EnumeratedItem>();
                
                foreach (Models.Value gender in GendersTranslated.Enumerated[0].Values)
                {
                    GendersUnsorted.Add(new EnumeratedItem 
                    {
                        Id = gender.Id,
                        Namel18N = gender.NameI18N[TwoLetterISO],
                        ImagePath = gender.Id == 1? "ic_connMale.png" : "ic_connFemale.png",
                    });
                }
                GenderList = new ObservableCollection<EnumeratedItem>(GendersUnsorted.OrderBy(g => g.Namel18N));

                ObservableCollection<EnumeratedItem> ManufacturersUnsorted = new ObservableCollection<EnumeratedItem>();

                // Manufacturer names are used exactly as received, with no translation.
                foreach (ManufacturersClass manufacturer in ManufacturersResponse.Manufacturers)
                {
                    ManufacturersUnsorted.Add(new EnumeratedItem
                    {
                        Namel18N = manufacturer.Name, 
                        Id = manufacturer.Id
                    });
                }

                ManufacturersList = new ObservableCollection<EnumeratedItem>(ManufacturersUnsorted.OrderBy(c => c.Namel18N));

            }
            finally
            {
                // No catch is present, so an exception from building the lists reaches LoadInfo's
                // finally block and skips its HideLoading call.
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Rebuilds SubFamiliesList for family ID on the UI thread, under a loading dialog.
        /// Afterwards it enables the subfamily picker only if the list is non-empty.
        /// </summary>
        private async void LoadSubFamalies(int ID)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                // The list is cleared and replaced on the main thread because pickers are bound to
                // it.
                await Device.InvokeOnMainThreadAsync(async ()=> 
                {
                    // Clearing first means an unknown ID, or a family without subfamilies, leaves
                    // an empty list. The finally block then disables the picker.
                    SubFamiliesList.Clear();
                    FamilyTranslated Family = FamiliesTraslated.Families.Where(f => f.Id == ID).FirstOrDefault();
                    if (Family != null && Family.Subfamilies != null)
                    {
                        ObservableCollection<EnumeratedItem> SubfamiliesUnsorted = new ObservableCollection<EnumeratedItem>();
                        foreach (Subfamily subfamily in Family.Subfamilies)
                        {
                            // A subfamily without a name in the current language falls back to its
                            // plain Name.
                            SubfamiliesUnsorted.Add(new EnumeratedItem
                            {
                                Id = subfamily.Id,
                                Namel18N = subfamily.NameI18N.ContainsKey(TwoLetterISO) ? subfamily.NameI18N[TwoLetterISO] : subfamily.Name
                            });
                        }
                        SubFamiliesList = new ObservableCollection<EnumeratedItem>(SubfamiliesUnsorted.OrderBy(f => f.Namel18N));
                    }
                    await Task.Delay(100);
                });
            }
            finally
            {
                // Runs even if the rebuild throws, so the picker state and the loading dialog are
                // always settled.
                if(SubFamiliesList.Count > 0)
                {
                    SubFamaliesEnable = true;
                }
                else
                {
                    SubFamaliesEnable = false;
                }
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void PerformSearchButton()
        {
            // A Busy status makes this command do nothing. The same guard is used on every
            // user-triggered action to stop re-entry.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // A search needs either a reference or at least one applied filter item. Selections
            // that were never applied do not count.
            if (string.IsNullOrEmpty(Reference) && FiltersList.Count == 0)
            {
                Error_reference = true;
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Components_ValuesEmptyToSearch, AppResources.Ok); ;
                return;
            }
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // Old results are removed before the request, so a failed search leaves the list
                // empty.
                if(ConnectorsToDisplay.Count > 0)
                {
                    ConnectorsToDisplay.Clear();
                }
                // Resets paging. This also strips a trailing "+" from the previous count text.
                IsLoadMoreEnabled = false;

                // Offset 0 requests the first page. Null selections and a null Sealed or
                // NumberCavities are passed as they are.
                ConnectorsInfo = await api.GetSearchOfConnectors(Reference, FamilySelected, SubFamilySelected, ColorSelected, GenderSelected, ManufacturerSelected, Sealed, NumberCavities, 0);
            }
            catch (Exception ex) 
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // Results are shown only when the reply has at least one connector. Otherwise the
                // user sees a "no connectors" alert.
                if (ConnectorsInfo != null && ConnectorsInfo.Connectors != null && ConnectorsInfo.Connectors.Count > 0)
                {
                    await MountConnectorsList();
                    ConnectorsVisible = true;
                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoConnectorsInSearch, AppResources.Ok);
                }
            }        
        }

        /// <summary>
        /// Opens the detail page by passing the whole connector as JSON in the route's query
        /// string.
        /// </summary>
        private async void PerformConnectorClicked(Connector connector)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(150);

            //Evitar sobrecargar dos argumentos en la URL, nan control uri to navigate is up to 2048 characters
            connector.FirstImage = null; 

            // FirstImage was cleared just before this line on the same object held in
            // ConnectorsToDisplay. The JSON is then escaped by ReplaceSpecialCharactersToSerialize
            // before it goes into the route.
            string StrConnector = JsonConvert.SerializeObject(connector);
            StrConnector = ReplaceSpecialCharactersToSerialize(StrConnector);

            // The receiving page reads the value through the ConnectorString query parameter.
            await Shell.Current.GoToAsync($"DrawerManager?ConnectorString={StrConnector}");
        }

        /// <summary>
        /// Localizes each connector of the latest page against the cached lookups, appends it to
        /// ConnectorsToDisplay, then updates the count, the offset and the load-more flag. Earlier
        /// pages stay in the list.
        /// </summary>
        private async Task MountConnectorsList()
        {
            foreach (Connector connector in ConnectorsInfo.Connectors)
            {
                // A connector without a commercial image keeps whatever FirstImage it already had.
                var imageVisual = LoadMainImage(connector.Images, connector.Reference);
                if (imageVisual != null)
                    connector.FirstImage = imageVisual;

                // Finds the matching family by Id and replaces the family and subfamily names only
                // when a translation for the current language exists. Otherwise the server's names
                // stay.
                if (FamiliesTraslated != null)
                {
                    if (connector.Family != null)
                    {
                        foreach (FamilyTranslated family in FamiliesTraslated.Families)
                        {
                            if (family.Id == connector.Family.Id)
                            {
                                if (family.NameI18N.ContainsKey(TwoLetterISO))
                                    connector.Family.Name = family.NameI18N[TwoLetterISO];
                                // Subfamilies are searched only inside the connector's own family.
                                // The outer loop stops after the first matching family.
                                if (connector.SubFamily != null && family.Subfamilies != null)
                                {
                                    foreach (Subfamily subfamily in family.Subfamilies)
                                    {
                                        if (subfamily.Id == connector.SubFamily.Id)
                                        {
                                            if (subfamily.NameI18N.ContainsKey(TwoLetterISO))
                                                connector.SubFamily.Name = subfamily.NameI18N[TwoLetterISO];
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                // A known gender gets a translated name and an icon. An unknown gender Id leaves
                // GenderProperties unset.
                if(connector.Gender != null)
                {
                    var GenderTranslated = GendersTranslated.Enumerated[0].Values.Where(g => g.Id == connector.Gender.Id).FirstOrDefault();
                    if (GenderTranslated != null)
                    {
                        connector.GenderProperties = new EnumeratedItem
                        {
                            Id = GenderTranslated.Id,
                            Namel18N = GenderTranslated.NameI18N[TwoLetterISO],
                            ImagePath = GenderTranslated.Id == 1 ? "ic_connMale.png" : "ic_connFemale.png",
                        };
                    }
                }
                else
                {
                    // A connector without a gender gets an empty placeholder with Id 0, so
                    // bindings never see a null item.
                    connector.GenderProperties = new EnumeratedItem
                    {
                        Id = 0,
                        Namel18N = "",
                        ImagePath = ""
                    };
                }

               

                // The color name comes from the cached lookup, where FillFilters has already
                // stripped its prefixes. The icon choice uses the same Ids 17 and 12 as the color
                // picker.
                if(connector.Color != null)
                {
                    var ColorTranslated = ColorsTranslated.Enumerated[0].Values.Where(c => c.Id == connector.Color.Id).FirstOrDefault();
                    if (ColorTranslated != null)
                    {
                        connector.Color.Name = ColorTranslated.NameI18N[TwoLetterISO];
                        connector.Color.Id = ColorTranslated.Id;
                    }
                    if (connector.Color.Id == 17 || connector.Color.Id == 12)
                    {
                        connector.Color.HtmlColor = connector.Color.Id == 17 ? "ic_color_multicolor.png" : "ic_color_transparent.png";
                        connector.Color.IsTransparentOrMulticolor = true;
                        connector.Color.HaveColor = false;
                    }
                    else
                    {
                        connector.Color.IsTransparentOrMulticolor = false;
                        connector.Color.HaveColor = true;
                    }
                }

                // A connector with this status Id is marked as cancelled for display.
                if (connector.Status.Id == 59 /*Cancelled.*/ )
                    connector.IsCanceled = true;

                ConnectorsToDisplay.Add(connector);
            }
            // The count covers every connector shown so far, not just this page. Example: two
            // pages of 100 give "Count: 200".
            CountConnectors = $"{AppResources.Count}: {ConnectorsToDisplay.Count}";
            // The next load-more request starts after the last connector shown. With 100 shown, it
            // asks for items from position 100.
            OffSet = ConnectorsToDisplay.Count;

            await Task.Delay(100);
            // Must run after OffSet is updated, because the decision is based on it.
            VerifyPermissionToLoadMore();

        }

        /// <summary>
        /// Builds an image source for the first image of type "COMMERCIAL", or returns null when
        /// there is no image list or no such entry.
        /// </summary>
        private UriImageSource LoadMainImage(List<ImageClass> ImagesList, string reference)
        {
            if (ImagesList == null)
                return null;

            var imageSource = ImagesList.FirstOrDefault(img => img.Type.Equals("COMMERCIAL"));
            if (imageSource == null)
                return null;

            UriImageSource uriImageSource = new UriImageSource();
            // Type, reference and file name are joined with "/" and URL-encoded as a single query
            // value, so those slashes are encoded as well.
            uriImageSource.Uri = new Uri("https://api.connector-catalog.example/GEOS/Images.aspx?filepath=/Connector%20Visual%20Aids/Connectors/" + System.Web.HttpUtility.UrlEncode(imageSource.Type + "/" + reference + "/" + imageSource.FileName));
            // Downloaded images are cached for one hour.
            uriImageSource.CacheValidity = new TimeSpan(1, 0, 0);
            return uriImageSource;
        }

        /// <summary>
        /// Opens the barcode scanner only when camera permission is already granted. The scanned
        /// text comes back through the "ScanResultText" message handled in the constructor.
        /// </summary>
        private async void PerformScannerButtonClick()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);
            var result = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (result == PermissionStatus.Granted)
            {
                await OpenScanner();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraPermissionRequired, AppResources.Ok);
                UserDialogs.Instance.HideLoading();
                // The scanner is not opened after this request. The user must tap the button again
                // once permission is granted.
                await Permissions.RequestAsync<Permissions.Camera>();
            }
        }

        /// <summary>
        /// Shows the scanner popup. The loading dialog opened by the caller is hidden in the
        /// finally block whether or not the popup could be shown.
        /// </summary>
        private async Task OpenScanner()
        {
            try
            {
                var popup = new GEOS.Views.WMS.Articles.ScannerPopup_BarCode();
                await PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fetches the next page using the current criteria and OffSet. An empty page turns
        /// load-more off. A non-empty page is appended by MountConnectorsList.
        /// </summary>
        private async void PerformLoadMoreCommand()
        {
            try
            {
                IsRefreshing = true;
                ConnectorsInfo = await api.GetSearchOfConnectors(Reference, FamilySelected, SubFamilySelected, ColorSelected, GenderSelected, ManufacturerSelected, Sealed, NumberCavities, OffSet);
                if (ConnectorsInfo != null)
                {
                    if (ConnectorsInfo.Connectors.Count > 0)
                    {
                        await MountConnectorsList();
                    }
                    else
                    {
                        // Disabling load-more here also removes the trailing "+" from the count
                        // text.
                        IsLoadMoreEnabled = false;
                    }
                }
            }
            catch (Exception ex) 
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // The pause keeps the refresh indicator visible briefly before it is cleared.
                await Task.Delay(250);
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Enables load-more only when OffSet is a positive multiple of the page size, taken to
        /// mean the last page came back full. With the default size of 100: OffSet 100 or 200
        /// enables it, while 0, 50 or 150 disables it.
        /// </summary>
        void VerifyPermissionToLoadMore()
        {
            int lastIndex = OffSet;
            // The page size comes from preferences and defaults to 100. It must be positive, since
            // it is used as a divisor.
            int CountToLoad = Preferences.Get("CounterItemsInPages", 100);
            if (lastIndex >= CountToLoad && lastIndex % CountToLoad == 0)
            {
                IsLoadMoreEnabled = true;
            }
            else
            {
                IsLoadMoreEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the filter items from the current selections. It does not search; it only hides
        /// earlier results so they are not shown against the new filters.
        /// </summary>
        private void PerformApplyFilter()
        {
            if(FiltersList.Count > 0)
            {
                FiltersList.Clear();
            }

            // With nothing selected the list stays empty and the reference error and result
            // visibility are left as they are.
            if(FamilySelected == null && SubFamilySelected == null && ColorSelected == null && GenderSelected == null && ManufacturerSelected == null && !SealedRequest && NumberCavities == null)
            {
                return;
            }
            else
            {
                if (Error_reference)
                {
                    Error_reference = false;
                }
                if (ConnectorsVisible)
                {
                    ConnectorsVisible = false;
                }
            }

            if(FamilySelected != null)
            {
                FiltersList.Add(new FilterBallon { Id = FamilySelected.Id, ValueToDisplay = FamilySelected.Namel18N, Type = "family" });
            }
            if (SubFamilySelected != null)
            {
                FiltersList.Add(new FilterBallon { Id = SubFamilySelected.Id, ValueToDisplay = SubFamilySelected.Namel18N, Type = "subFamily" });
            }
            if (ColorSelected != null)
            {
                FiltersList.Add(new FilterBallon { Id = ColorSelected.Id, ValueToDisplay = ColorSelected.Name, Type = "color" });
            }
            if (GenderSelected != null)
            {
                FiltersList.Add(new FilterBallon { Id = GenderSelected.Id, ValueToDisplay = GenderSelected.Namel18N, Type = "gender" });
            }
            if (ManufacturerSelected != null)
            {
                FiltersList.Add(new FilterBallon { Id = ManufacturerSelected.Id, ValueToDisplay = ManufacturerSelected.Namel18N, Type = "company" });
            }
            // The sealed item is added only while the sealed filter is requested. Its text
            // reflects the switch state.
            if(SealedRequest)
            {
                if (Sealed != null)
                {
                    if ((bool)Sealed)
                    {
                        FiltersList.Add(new FilterBallon { ValueToDisplay = AppResources.Sealed, Type = "sealed" });
                    }
                    else
                    {
                        FiltersList.Add(new FilterBallon { ValueToDisplay = AppResources.NotSealed, Type = "sealed" });

                    }
                }
            }
            if (NumberCavities != null)
            {
                // Exactly 1 uses the singular resource, as in "1 <Cavity>". Any other value, such
                // as 3, uses the plural, as in "3 <Cavities>".
                FiltersList.Add(new FilterBallon { ValueToDisplay = NumberCavities == 1 ? $"{NumberCavities} {AppResources.Cavity}" : $"{NumberCavities} {AppResources.Cavities}", Type = "cavities" });
            }
        }

        /// <summary>
        /// Removes the first filter item with the same Type as the one tapped and clears the
        /// matching selection, then hides the results so they are not shown for criteria that
        /// changed.
        /// </summary>
        private void PerformRemoveFromFilter(FilterBallon filter)
        {
            FilterBallon FilterToEliminate = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if(FilterToEliminate != null)
            {
                FiltersList.Remove(FilterToEliminate);
                // The case labels must match the Type strings written in PerformApplyFilter. An
                // unknown Type removes the item but clears no selection.
                switch (filter.Type)
                {
                    case "family":
                        // Through the FamilySelected setter this also clears SubFamilySelected.
                        FamilySelected = null;
                        break;
                    case "subFamily":
                        SubFamilySelected = null;
                        break;
                    case "color":
                        ColorSelected = null;
                        break;
                    case "gender":
                        GenderSelected = null;
                        break;
                    case "cavities":
                        NumberCavities = null;
                        break;
                    case "sealed":
                        // Through the SealedRequest setter this also sets Sealed to null.
                        SealedRequest = false;
                        break;
                    case "company":
                        ManufacturerSelected = null;
                        break;

                }

                if (ConnectorsVisible)
                {
                    ConnectorsVisible = false;
                }
            }
        }
        /// <summary>
        /// Clears every filter item and selection and hides the results. Reference is left
        /// unchanged.
        /// </summary>
        private void PerformClearFilters()
        {
            FiltersList.Clear();
            // SubFamilySelected is not set directly here; the FamilySelected setter clears it.
            FamilySelected = null;
            ColorSelected = null;
            GenderSelected = null;
            NumberCavities = null;
            // Sets Sealed to null as well, through the SealedRequest setter.
            SealedRequest = false;
            ManufacturerSelected = null;
            if (ConnectorsVisible)
            {
                ConnectorsVisible = false;
            }
        }
        #endregion
    }
}

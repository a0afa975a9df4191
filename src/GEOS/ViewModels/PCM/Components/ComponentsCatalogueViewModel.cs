/*
 * Loads the detection list and the sale prices from APIServices the first time the page appears.
 * It then gives each detection a translated name, group and description, a price text and a main
 * image. Detections of type "Spare Part" that have a Group are split into tabs: an "All" tab
 * first, then one tab per translated group name in key order. SelectedIndex marks which tab is
 * selected, and the search handler filters only that tab's visible list against its full list.
 * Tapping a detection sends it as JSON to the drawer page. GroupedDetectionsClass holds each tab's
 * sorted full list, visible subset, count text and selected flag.
 */
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.PCM.Components
{
    public class ComponentsCatalogueViewModel : BaseViewModel
    {
        #region Private Variables
        private APIServices api;

        /// <summary>
        /// Stays null until the list call succeeds; once set, OnAppearing does not load again.
        /// </summary>
        private DetectionsResponse DetectionsResponse;
        private DetectionsPricesResponse DetectionsPricesResponse;

        private bool _isVisible;
        #endregion

        #region Constructor

        public ComponentsCatalogueViewModel()
        {
            api = new APIServices();
            ComponentClicked = new Command<DetectionClass>(PerformComponentClicked);
        }
        #endregion

        #region Public Properties   
        public Command<DetectionClass> ComponentClicked { get; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        /// <summary>
        /// -1 means no tab is selected, so the SelectedIndex setter skips the IsSelected update for
        /// that side.
        /// </summary>
        const int UnselectedIndex = -1;
        int selectedIndex = UnselectedIndex;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Setting the same index again does nothing, so IsSelected is not set a second
                // time.
                if (selectedIndex == value)
                    return;

                // Moves the selected flag from the old tab to the new one. For example, going from
                // 0 to 2 sets tab 0 to false and tab 2 to true. Any index other than -1 has to be
                // within DetectionsByGroup.
                if (selectedIndex != UnselectedIndex)
                    DetectionsByGroup[selectedIndex].IsSelected = false;

                SetProperty(ref selectedIndex, value);

                if (selectedIndex != UnselectedIndex)
                    DetectionsByGroup[selectedIndex].IsSelected = true;
            }
        }

        private ObservableCollection<GroupedDetectionsClass> _detectionsByGroup;
        public ObservableCollection<GroupedDetectionsClass> DetectionsByGroup
        {
            get { return _detectionsByGroup; }
            set
            {
                SetProperty(ref _detectionsByGroup, value);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Clicks go through only when GetBusyStatus returns 1, which keeps a double tap from
        /// navigating twice.
        /// </summary>
        private async void PerformComponentClicked(DetectionClass component)
        {
            if (GetBusyStatus().Equals(0))
            {
                return;
            }

            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            // The image source is cleared before serializing so that it is not put into the
            // navigation string; the drawer rebuilds its images from Images. The shared list item
            // gets its image back right after.
            var mainImageToDisplay = component.MainImageToDisplay;
            component.MainImageToDisplay = null;

            string serializedObject = JsonConvert.SerializeObject(component, Formatting.Indented);
            component.MainImageToDisplay = mainImageToDisplay;
            // Special characters are replaced after serializing so the JSON can travel in the
            // query string; the drawer reverses this after unescaping.
            serializedObject = ReplaceSpecialCharactersToSerialize(serializedObject);

            // The query name must match the drawer's QueryProperty, ComponentString.
            await Shell.Current.GoToAsync($"ComponentDrawerManager?ComponentString=" + serializedObject);
        }

        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (DetectionsResponse == null)
            {
                // The content stays hidden until LoadDetectionsList has filled and grouped the
                // data.
                IsVisible = false;

                await LoadDetectionsList();
            }
        }

        private async Task LoadDetectionsList()
        {
            try
            {
                DetectionsResponse = await api.GetDetectionsList(4, null);
                // Prices come for the preferred plant and currency saved in Preferences, with
                // defaults used when those keys are unset.
                DetectionsPricesResponse = await api.GetDetectionsPrices(Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                // The error is logged first, and then a no-connection popup carrying the exception
                // is shown.
                var noConnectionPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(noConnectionPopUp);
            }
            finally
            {
                // Data is processed only when both calls returned; otherwise the page goes back.
                if (DetectionsResponse != null && DetectionsPricesResponse != null)
                {
                    // The language is chosen once and reused for every detection.
                    if (string.IsNullOrEmpty(TwoLetterISO))
                    {
                        GetTwoLetterISO();
                    }

                    foreach (var component in DetectionsResponse.Detections)
                    {
                        // Detections without a Group are not translated or priced, and
                        // OrderDetections leaves them out as well.
                        if (component.Group != null)
                        {
                            // TwoLetterISO was only checked against the first detection's names,
                            // so a dictionary without that language falls back to English, then
                            // to an empty text.
                            component.NameTranslated = Translate(component.NameI18N, TwoLetterISO);
                            component.GroupTranslated = Translate(component.Group.NameI18N, TwoLetterISO);
                            component.DescriptionTranslated = Translate(component.DescriptionI18N, TwoLetterISO);

                            // Gives "-" when no price entry exists for the Id.
                            component.Price = ReturnComponentPrice(component.Id);

                            var MainImageToDisplay = LoadMainImage(component.Images);

                            if (MainImageToDisplay != null)
                            {
                                component.MainImageToDisplay = MainImageToDisplay;
                            }
                            else
                            {
                                // Detections with no images get the placeholder image.
                                component.MainImageToDisplay = "empty.jpg";
                            }
                        }
                    }

                    // Grouping waits until translation is done, because groups are keyed by
                    // GroupTranslated and sorted by NameTranslated.
                    await OrderDetections();

                    IsVisible = true;
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }

                // Hides the loading dialog on both paths.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        private async Task OrderDetections()
        {
            ObservableCollection<GroupedDetectionsClass> tempList = new ObservableCollection<GroupedDetectionsClass>();

            try
            {
                // The "All" tab uses the same filter as the per-group tabs, so it holds every
                // detection shown in any other tab.
                tempList.Add(new GroupedDetectionsClass(AppResources.All, DetectionsResponse.Detections.Where(d => d.Group != null && d.Type.Equals("Spare Part"))));

                // Detections whose translated group names are equal fall into one tab, and the
                // tabs are ordered by that name.
                var groupedDetections = from detection in DetectionsResponse.Detections
                                        where detection.Group != null 
                                        && detection.Type.Equals("Spare Part")
                                        group detection by detection.GroupTranslated into Group
                                        orderby Group.Key
                                        select Group;

                foreach (var group in groupedDetections)
                {
                    tempList.Add(new GroupedDetectionsClass(group.Key, group));
                }
            }
            finally
            {
                // Runs even if grouping failed part way through, so the list shows whatever tabs
                // were built before the failure.
                DetectionsByGroup = tempList;
                // Resetting the field directly skips the old-tab step in the setter, which would
                // otherwise index into the new list with the old index. It also makes setting 0
                // take effect when the index was already 0.
                selectedIndex = UnselectedIndex;
                SelectedIndex = 0;
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Uses the first sale price entry whose Detection.Id matches, and within it only the first
        /// price. The result is the amount text from ConvertIsDecimalOrNot followed directly by the
        /// currency symbol, with no space between them.
        /// </summary>
        private string ReturnComponentPrice(int ID)
        {
            DetectionSalePrice DSP = DetectionsPricesResponse.SalePrices.Where(d => d.Detection.Id == ID).FirstOrDefault();

            if (DSP != null)
            {
                return (ConvertIsDecimalOrNot(DSP.Prices[0].Amount) + DSP.Prices[0].Currency.Symbol);
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Tries the requested language, then "en", then returns an empty string. For example, with
        /// iso "de" and only "en" and "es" keys, it returns the "en" text.
        /// </summary>
        private static string Translate(IDictionary<string, string> names, string iso)
        {
            if (names.TryGetValue(iso, out var text) || names.TryGetValue("en", out text))
                return text;

            return string.Empty;
        }

        private void GetTwoLetterISO()
        {
            // Takes the current UI culture's two-letter language code.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            // Only the first detection's name keys are checked; if they lack the language, "en" is
            // used for every detection.
            if (!DetectionsResponse.Detections[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        /// <summary>
        /// Only the first image is used. It returns null when there is none, and the caller then
        /// substitutes the placeholder. The file name is URL-encoded, and the image is cached for
        /// one hour.
        /// </summary>
        private UriImageSource LoadMainImage(List<ImageModule> ImagesList)
        {
            if (ImagesList == null || ImagesList.Count < 1)
                return null;

            ImageModule imageModule = ImagesList[0];

            return new UriImageSource
            {
                Uri = new Uri(string.Format("https://api.catalogue.example/GEOS/Images.aspx?filepath=/Images/Detections/{0}/{1}", imageModule.Id, System.Web.HttpUtility.UrlEncode(imageModule.FileName))),
                CacheValidity = TimeSpan.FromHours(1)
            };
        }

        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;

            if (searchTerm == null)
                return;

            // Whitespace-only text counts as empty, which restores the tab's full list.
            if (string.IsNullOrWhiteSpace(searchTerm))
                searchTerm = string.Empty;

            if (searchTerm != string.Empty)
            {
                searchTerm = searchTerm.ToLowerInvariant();

                // The search matches the shown name or Abbreviation, case-insensitively, and only
                // inside the group that is currently selected.
                var matchingItems = DetectionsByGroup[SelectedIndex].AllDetections.Where(det => det.NameTranslated.ToLowerInvariant().Contains(searchTerm) || det.Abbreviation.ToLowerInvariant().Contains(searchTerm)).ToList();

                // Remove it from our list of results
                foreach (var detection in DetectionsByGroup[SelectedIndex].AllDetections)
                {
                    // Matches are compared by Id, not by reference.
                    if (!matchingItems.Any(d => d.Id == detection.Id))
                    {
                        DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Remove(detection);
                        continue;
                    }

                    // Matching items already on display are not added again, so each detection
                    // shows at most once.
                    if (!DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Any(d => d.Id == detection.Id))
                        DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Add(detection);
                }
            }
            else
            {
                // Refilling from AllDetections brings back the name order the tab was built with.
                DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Clear();

                foreach (var item in DetectionsByGroup[SelectedIndex].AllDetections)
                {
                    DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Add(item);
                }
            }

            // The count always reflects the visible subset, for example "Count: 3" after a search
            // leaves three items.
            DetectionsByGroup[SelectedIndex].CountComponents = $"{AppResources.Count}: {DetectionsByGroup[SelectedIndex].DetectionsToDisplay.Count}";
        }
        #endregion
    }

    /// <summary>
    /// One tab of the catalogue. AllDetections is fixed at construction, and DetectionsToDisplay is
    /// the subset that the search changes.
    /// </summary>
    public class GroupedDetectionsClass : BaseViewModel
    {
        public GroupedDetectionsClass(string groupKey, IEnumerable<DetectionClass> detections)
        {
            // A null or empty key becomes an empty string, and null detections become an empty
            // list.
            if (string.IsNullOrEmpty(groupKey))
            {
                GroupKey = string.Empty;
            }
            else
            {
                GroupKey = groupKey;
            }

            if (detections == null)
            {
                AllDetections = new List<DetectionClass>();
            }
            else
            {
                // The full list is sorted by translated name, so tabs list their items
                // alphabetically.
                AllDetections = detections.OrderBy(d => d.NameTranslated).ToList();
            }

            // The visible list starts as a copy of the full list, so every item is shown before
            // any search.
            DetectionsToDisplay = new ObservableCollection<DetectionClass>(AllDetections);

            CountComponents = $"{AppResources.Count}: {DetectionsToDisplay.Count}";
        }
        public IReadOnlyList<DetectionClass> AllDetections { get; }

        private ObservableCollection<DetectionClass> _detectionsToDisplay;

        public ObservableCollection<DetectionClass> DetectionsToDisplay
        {
            get 
            { 
                return _detectionsToDisplay; 
            }
            set
            {
                SetProperty(ref _detectionsToDisplay, value);
            }
        }


        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;

            set
            {
                // Setting the same value does nothing.
                if (value == isSelected)
                    return;

                SetProperty(ref isSelected, value);
            }
        }

        public string GroupKey { get; }

        private string _countComponents;
        public string CountComponents
        {
            get
            {
                return _countComponents;
            }
            set
            {
                SetProperty(ref _countComponents, value);
            }
        }
    }
}

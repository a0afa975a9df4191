/*
 * Shows one article, named by a Shell query parameter, with a side drawer of six sections that
 * swap the displayed content view. Setting ArticleReference unescapes and normalizes the value
 * and, while no response is loaded, queues LoadArticle on the main thread. LoadArticle fetches the
 * article through APIServices, picks a display language, and builds and shows the properties view;
 * on a failure or an empty result it leaves the page via "..". A drawer tap restyles the entries
 * through AdjustDrawer and builds the tapped section's view from the first article of the stored
 * response. Every section reads Articles[0], so the response must be loaded before any tap.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.WMS;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.WMS.Articles;
using GEOS.Views.WMS.Articles.DrawerViews;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.WMS.Articles
{
    /// <summary>
    /// Shell fills the ArticleReference property from the query parameter of the same name when it
    /// navigates here.
    /// </summary>
    [QueryProperty(nameof(ArticleReference), nameof(ArticleReference))]
    public class WMS_ArticlesDrawerViewModel : BaseViewModel
    {
        private string _articleReference;
        public string ArticleReference
        {
            set
            {
                // A null value becomes an empty string before unescaping. The ArticleResponse null
                // check stops a second assignment after a load has finished from fetching again.
                // An assignment made while the first load is still pending queues another load.
                // Exceptions are tracked and swallowed, so a bad value leaves the page with no
                // load started.
                try
                {
                    _articleReference = Uri.UnescapeDataString(value ?? string.Empty);
                    _articleReference = ReplaceSpecialCharactersToDeserialize(_articleReference);
                    if (ArticleResponse == null)
                    {
                        Title = _articleReference;
                        Device.BeginInvokeOnMainThread(async () => await LoadArticle());
                    }

                }
                catch (Exception e) { Crashes.TrackError(e); }
            }
            get { return _articleReference; }
        }
        public WMS_ArticlesDrawerViewModel()
        {
            api = new APIServices();
            DrawerTitle = AppResources.Properties;
            // The Ids 0 to 5 are the cases handled in PerformDrawerItemTapped. Only Id 0 starts
            // selected, matching the properties view that LoadArticle shows first. Every Source
            // ends in "blue" or "gray", which AdjustDrawer relies on when it swaps the color
            // suffix.
            DrawerItems = new ObservableCollection<DrawerItem>
            {
                new DrawerItem() { Id = 0, Name = AppResources.Properties, Source = "ic_conn_prop_blue", IsSelected = true,ColorHTML = "#00509F" },
                new DrawerItem() { Id = 1, Name = AppResources.Locations, Source = "ic_drawer_location_gray",IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 2, Name = AppResources.Forecast, Source = "ic_drawer_forecast_gray", IsSelected = false,ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 3, Name = AppResources.Manufacturers, Source = "ic_drawer_manufacturer_gray", IsSelected = false,ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 4, Name = AppResources.Links, Source = "ic_conn_link_gray", IsSelected = false,ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 5, Name = AppResources.Components, Source = "ic_article_components_gray", IsSelected = false,ColorHTML = "#FF747474" }
            };
        }


        #region -- Private helpers --
        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }
        /// <summary>
        /// Only the page directly below the top is inspected, and only when the stack has more than
        /// two pages. Example: with four pages, index 2 is checked and removed if it is another
        /// WMS_ArticlesDrawerPage, so article pages do not pile up one after another.
        /// </summary>
        public void RemovePageInStack()
        {
            if (Shell.Current.Navigation.NavigationStack.Count > 2)
            {
                int index = Shell.Current.Navigation.NavigationStack.Count - 2;
                System.Type page = typeof(WMS_ArticlesDrawerPage);

                if (Shell.Current.Navigation.NavigationStack[index].GetType() == page)
                {
                    Page pageToRemove = Shell.Current.Navigation.NavigationStack[index];
                    Shell.Current.Navigation.RemovePage(pageToRemove);
                }
            }
        }
        async Task LoadArticle()
        {
            // The failed flag stops the finally block from alerting and navigating back a second
            // time after the catch has already done both.
            bool failed = false;
            try
            {
                ArticleResponse = await api.Get_WMS_FindArticle(ArticleReference);
            }
            catch (Exception ex)
            {
                failed = true;
                Crashes.TrackError(ex, await SendDataToAppCenter());
                var popup = new PopUpNoConnection(null, null, ex);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // This runs even after the catch above has navigated back; in that case it only
                // hides the loading. Otherwise a null response, or one with no articles, shows the
                // error alert and navigates back.
                if (ArticleResponse != null && ArticleResponse.Articles.Count > 0)
                {
                    // TwoLetterISO is set here so that the Links section can later use it to pick
                    // descriptions.
                    GetTwoLetterISO();

                    await Build_View_Properties();


                    Device.BeginInvokeOnMainThread(() => ContentView = View_Properties);
                    ContentViewVisible = true;

                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    if (!failed)
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "An error occurred while loading the article, please try again, if it persists contact support !", AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                    if (!failed)
                        await Shell.Current.GoToAsync("..");
                }
            }
        }

        private async Task Build_View_Properties()
        {
            try
            {
                // An IsObsolete value of 1 gives true; any other value gives false.
                bool isArticleObsolete = (ArticleResponse.Articles[0].IsObsolete == 1 ? true : false);
                // The properties view is built once and reused each time drawer item 0 is
                // selected.
                View_Properties = new View_WMSArticle_Properties(ArticleResponse.Articles[0], isArticleObsolete);

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred loading properties view, please contact support !", AppResources.Ok);
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
        }
        /// <summary>
        /// Tapping the item that is already selected does nothing. Every other section view is
        /// rebuilt on each tap. Each case restyles the drawer, hides the content, and queues the
        /// new view on the main thread. An Id outside 0 to 5 still shows and hides the loading and
        /// changes the title to the item's name, but leaves the drawer styling and the content
        /// unchanged.
        /// </summary>
        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                bool allOk = true;
                switch (item.Id)
                {
                    case 0:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() => ContentView = View_Properties);
                        break;
                    case 1:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() => ContentView = new View_WMSArticle_Locations(ArticleResponse.Articles[0].Locations));
                        break;
                    case 2:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (ArticleResponse.Articles[0].Forecast != null)
                            {
                                foreach (Forecast f in ArticleResponse.Articles[0].Forecast)
                                {
                                    // A positive Quantity is shown as is with the up icon and type
                                    // "PO". A zero or negative Quantity is shown as its absolute
                                    // value with the down icon and type "OT". Example: -5 displays
                                    // as 5 with "OT", and 0 displays as 0 with "OT".
                                    if (f.Quantity > 0)
                                    {
                                        f.QuantityToDisplay = f.Quantity;
                                        f.IconPath = "ic_triangleUp_green.png";
                                        f.Type = "PO";
                                    }
                                    else
                                    {
                                        f.QuantityToDisplay = Math.Abs(f.Quantity);
                                        f.IconPath = "ic_triangleDown_red.png";
                                        f.Type = "OT";
                                    }
                                }
                            }

                            ContentView = new View_WMSArticle_Forecast(ArticleResponse.Articles[0].Forecast);

                        });
                        break;
                    case 3:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (ArticleResponse.Articles[0].Manufacturers != null)
                            {
                                foreach (var man in ArticleResponse.Articles[0].Manufacturers)
                                {
                                    // The flag image name is built from the country code, for
                                    // example an Iso2 of "fr" gives "flag_fr".
                                    man.Country.FlagSource = "flag_" + man.Country.Iso2;
                                }
                            }

                            ContentView = new View_WMSArticle_Manufacturers(ArticleResponse.Articles[0].Manufacturers);
                        });

                        break;
                    case 4:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (ArticleResponse.Articles[0].Links != null)
                            {
                                foreach (var link in ArticleResponse.Articles[0].Links)
                                {
                                    // A link with no description for TwoLetterISO gets an empty
                                    // one; that language was only checked against the article
                                    // NameI18N.
                                    link.DescriptionI18N.TryGetValue(TwoLetterISO, out var description);
                                    link.DescriptionToDisplay = description;
                                }
                            }

                            ContentView = new View_WMSArticle_Links(ArticleResponse.Articles[0].Links);
                        });

                        break;
                    case 5:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() => ContentView = new View_WMSArticle_Components(ArticleResponse.Articles[0].Components));
                        break;
                    default:
                        break;

                }

                if (allOk)
                {
                    DrawerTitle = item.Name;
                }

                // Visibility is switched back on after the switch; the view assignment itself was
                // queued on the main thread inside the case.
                ContentViewVisible = true;
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();

            }
        }

        /// <summary>
        /// The last four characters of Source are replaced with the new color, which only works
        /// because every Source ends in "blue" or "gray". Example: "ic_drawer_location_gray"
        /// becomes "ic_drawer_location_blue". Only the previously selected item is reset; the other
        /// items are left untouched. The 150 ms wait in finally runs on both success and failure.
        /// </summary>
        private async Task AdjustDrawer(int idSelected)
        {
            try
            {
                foreach (DrawerItem drawerI in DrawerItems)
                {
                    if (drawerI.Id == idSelected)
                    {
                        drawerI.IsSelected = true;
                        drawerI.ColorHTML = "#00509F";
                        drawerI.Source = drawerI.Source.Substring(0, drawerI.Source.Length - 4) + "blue";
                    }
                    else
                    {
                        if (drawerI.IsSelected)
                        {
                            drawerI.IsSelected = false;
                            drawerI.ColorHTML = "#FF747474";
                            drawerI.Source = drawerI.Source.Substring(0, drawerI.Source.Length - 4) + "gray";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Uses the current UI culture's two-letter language code and falls back to "en" when the
        /// first article's NameI18N has no entry for it. Example: "de" with keys {"en","fr"} gives
        /// "en".
        /// </summary>
        private void GetTwoLetterISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!ArticleResponse.Articles[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        #endregion




        #region -- Public helpers --
        private APIServices api;
        /// <summary>
        /// Null until a fetch succeeds; the ArticleReference setter uses this to decide whether to
        /// queue a load.
        /// </summary>
        private FindArticleResponse ArticleResponse;
        private ContentView View_Properties;

        public string DrawerTitle
        {
            get => _drawerTitle;
            set => SetProperty(ref _drawerTitle, value);
        }

        public ContentView ContentView
        {
            get => _contentView;
            set => SetProperty(ref _contentView, value);
        }
        /// <summary>
        /// Set to false before a section view is swapped in and back to true after it.
        /// </summary>
        public bool ContentViewVisible
        {
            get => _contectViewVisible;
            set => SetProperty(ref _contectViewVisible, value);
        }



        /// <summary>
        /// The Command is created once and cached; its parameter is the tapped DrawerItem.
        /// </summary>
        public ICommand DrawerItemTapped
        {
            get
            {
                if (drawerItemTapped == null)
                    drawerItemTapped = new Command<DrawerItem>(PerformDrawerItemTapped);
                return drawerItemTapped;
            }
        }

        public ObservableCollection<DrawerItem> DrawerItems
        {
            get => _drawerItems;
            set => SetProperty(ref _drawerItems, value);
        }

        #endregion

        #region -- Data fields --

        private string _drawerTitle;
        private ContentView _contentView;
        private bool _contectViewVisible;
        private Command drawerItemTapped;
        private ObservableCollection<DrawerItem> _drawerItems;
        #endregion
    }
}

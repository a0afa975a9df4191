/*
 * Shows one component, received from the catalogue as JSON in the ComponentString navigation
 * query, in a drawer with Properties, Links and Attachments tabs. Setting ComponentString
 * deserializes the component once and calls BuildViews, which builds the properties view, shows it
 * and hides the loading dialog the catalogue opened before navigating. Tapping a drawer item runs
 * AdjustDrawer to recolour the tabs and then swaps ContentView. The properties view is built once
 * and cached in View_Properties, while the links and attachments views are created again on every
 * tap.
 */
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using GEOS.Views.CCM.Drawer_Views;
using GEOS.Views.PCM.Components.Component_DrawerViews;
using GEOS.Views.PCM.Modules.Modules_Drawer_Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.PCM.Components
{
    /// <summary>
    /// Shell fills ComponentString from the query parameter of the same name, which the catalogue's
    /// PerformComponentClicked puts into the route.
    /// </summary>
    [QueryProperty(nameof(ComponentString), nameof(ComponentString))]
    public class CompDrawerManagerViewModel : BaseViewModel
    {
        #region Private Variables

        private string _componentString;       

        /// <summary>
        /// Created on first read of DrawerItemTapped and reused after that.
        /// </summary>
        private Command drawerItemTapped;

        private DetectionClass _componentSelected;
        private ObservableCollection<DrawerItem> _drawerItems;
        private string _drawerTitle;
        private ContentView _contentView;

        private bool _contectViewVisible;

        /// <summary>
        /// Built once by Build_View_Properties and reused whenever tab 0 is chosen again.
        /// </summary>
        private ContentView View_Properties;

        #endregion

        #region Constructor

        public CompDrawerManagerViewModel()
        {
            // The title starts as Properties because item 0 is the one selected at start.
            DrawerTitle = AppResources.Properties;

            // Ids 0, 1 and 2 are the cases PerformDrawerItemTapped switches on. Every Source ends
            // in "blue" or "gray", the four-letter suffix AdjustDrawer swaps.
            DrawerItems = new ObservableCollection<DrawerItem>
            {
                new DrawerItem { Id = 0, Name = AppResources.Properties, Source = "ic_conn_prop_blue", IsSelected = true, ColorHTML="#00509F" },
                new DrawerItem { Id = 1, Name = AppResources.Links, Source = "ic_conn_link_gray", IsSelected = false, ColorHTML="#FF747474" },
                new DrawerItem { Id = 2, Name = AppResources.Attachments, Source = "ic_conn_attach_gray", IsSelected = false, ColorHTML="#FF747474" },
            };
        }
        #endregion

        #region Public Properties

        public string ComponentString
        {
            get
            {
                return _componentString;
            }
            set
            {
                try
                {
                    // A null query value becomes an empty string before unescaping.
                    _componentString = Uri.UnescapeDataString(value ?? string.Empty);
                    // Reverses ReplaceSpecialCharactersToSerialize, which the catalogue applies
                    // before navigating, and it has to run after unescaping and before the JSON
                    // parse.
                    _componentString = ReplaceSpecialCharactersToDeserialize(_componentString);

                    // Deserializing and building happen only for the first value; later sets
                    // update the stored string but keep the component and views already built.
                    if (ComponentSelected == null)
                    {
                        ComponentSelected = JsonConvert.DeserializeObject<DetectionClass>(_componentString);
                        BuildViews();
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error founded in deserialization, please contact support.", AppResources.Ok);
                    // The loading dialog the catalogue opened would otherwise stay on screen after
                    // the failure.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    // Without a component there is nothing to show, so the drawer goes back once
                    // Shell has shown it.
                    Device.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync(".."));

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        public DetectionClass ComponentSelected
        {
            get { return _componentSelected; }
            set
            {
                SetProperty(ref _componentSelected, value);
            }
        }

        public ObservableCollection<DrawerItem> DrawerItems
        {
            get { return _drawerItems; }
            set
            {
                SetProperty(ref _drawerItems, value);
            }
        }

        public string DrawerTitle
        {
            get { return _drawerTitle; }
            set
            {
                SetProperty(ref _drawerTitle, value);
            }
        }

        public ContentView ContentView
        {
            get { return _contentView; }
            set
            {
                SetProperty(ref _contentView, value);
            }
        }

        public bool ContentViewVisible
        {
            get { return _contectViewVisible; }
            set
            {
                SetProperty(ref _contectViewVisible, value);
            }
        }
        /// <summary>
        /// The command takes the tapped DrawerItem as its parameter.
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

        #endregion

        #region Commands

        public void OnAppearing()
        {
            // Impersonation state comes from Preferences and is read again each time the page
            // appears.
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        /// <summary>
        /// Called from the ComponentString setter without being awaited, so failures here do not
        /// reach the setter's catch block.
        /// </summary>
        private async void BuildViews()
        {
            if (ComponentSelected != null)
            {
                try
                {
                    // The page title shows the component's Abbreviation.
                    Title = ComponentSelected.Abbreviation;

                    // Build_View_Properties must finish first, because it is what assigns
                    // View_Properties.
                    await Build_View_Properties();                    

                    // ContentView is assigned on the main thread because it holds a view.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        ContentView = View_Properties;
                    });
                }
                finally
                {
                    // Runs even if building failed, so the content area is shown and the loading
                    // dialog from the catalogue is closed either way.
                    ContentViewVisible = true;
                    await Task.Delay(50);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();                    
                }
            }
            else
            {
                // With no component there is nothing to show, so the page goes back.
                await Shell.Current.GoToAsync("..");
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        private async Task Build_View_Properties()
        {
            Component_Properties properties=new Component_Properties();
            properties.CommercialImages = new List<ImagesToCarousel>();

            try
            {
                if (ComponentSelected.Images != null)
                {
                    // Each image becomes a carousel entry whose URL is built from the image's Id
                    // and its URL-encoded FileName, and it is cached for one hour.
                    foreach (var item in ComponentSelected.Images)
                    {
                        properties.CommercialImages.Add(new ImagesToCarousel
                        {
                            PathImage = new UriImageSource
                            {
                                Uri = new Uri("https://api.catalogue.example/GEOS/Images.aspx?filepath=/Images/Detections/"+ item.Id+ "/"+ System.Web.HttpUtility.UrlEncode(item.FileName)),
                                CacheValidity = TimeSpan.FromHours(1)
                            },
                            IsEmpty = false
                        });
                    }
                }


                // The placeholder keeps the carousel at one entry or more, marked IsEmpty so it
                // can be told apart from a real image.
                if (properties.CommercialImages.Count < 1)
                {
                    properties.CommercialImages.Add(new ImagesToCarousel
                    {
                        PathImage = "empty.jpg",
                        IsEmpty = true
                    });
                }

                properties.Name = ComponentSelected.NameTranslated;
                properties.Family = ComponentSelected.GroupTranslated;
                properties.SalePrice = ComponentSelected.Price;
                properties.Description = ComponentSelected.DescriptionTranslated;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred loading properties view, please contact support !", AppResources.Ok);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Because the view is built in finally, View_Properties is set even after the
                // catch has run, holding whatever fields were filled before the failure.
                if (properties != null)
                {
                    View_Properties = new View_Component_Properties(properties);
                }
            }
        }

        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            // Tapping the tab that is already selected does nothing.
            if(!item.IsSelected)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);                
                await Task.Delay(50);

                // The tab colours and icons change before the content is swapped.
                await AdjustDrawer(item.Id);
                // The content area is hidden during the swap and shown again afterwards.
                ContentViewVisible = false;

                switch (item.Id)
                {
                    case 0:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = View_Properties;
                        });
                        break;
                    case 1:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Links and attachments views are created anew from the component on
                            // every tap, unlike the cached properties view.
                            ContentView = new View_Module_Links(ComponentSelected.Links);
                        });
                        break;
                    case 2:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new View_Module_Attachments(ComponentSelected.Attachments);
                        });
                        break;
                    default:
                        break;
                }
                ContentViewVisible = true;

                // The drawer title follows the tab's Name.
                DrawerTitle = item.Name;
                await Task.Delay(50);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }            
        }

        /// <summary>
        /// Marks the item with idSelected as selected and resets only the item that was selected
        /// before, leaving other items untouched. For example, choosing Id 1 while 0 is selected
        /// turns "ic_conn_link_gray" into "ic_conn_link_blue" and "ic_conn_prop_blue" into
        /// "ic_conn_prop_gray".
        /// </summary>
        private async Task AdjustDrawer(int idSelected)
        {
            try
            {
                foreach (var item in DrawerItems)
                {
                    if (item.Id == idSelected)
                    {
                        item.IsSelected = true;
                        item.ColorHTML = "#00509F";
                        // Dropping the last four characters works because "blue" and "gray" are
                        // both four letters long.
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        item.ColorHTML = "#FF747474";
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                    // If adjusting the drawer fails, the page goes back after the error alert.
                    await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
        }
        #endregion
    }
}

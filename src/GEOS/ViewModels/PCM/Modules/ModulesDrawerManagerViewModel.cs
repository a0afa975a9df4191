/*
 * Shows one module's detail page with a three-entry drawer: properties, links and attachments.
 * Shell passes the module as escaped JSON through the ModuleString query property, whose setter
 * unescapes it, deserializes it the first time only and then calls BuildViews to build the
 * properties view. The properties view is kept in View_Properties and reused, while the links and
 * attachments views are created on each tap. Tapping a drawer entry recolours the entries through
 * AdjustDrawer, then swaps ContentView and the drawer title.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Web;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views.CCM.Drawer_Views;
using GEOS.Views.PCM.Modules.Modules_Drawer_Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.PCM.Modules
{
    /// <summary>
    /// Shell sets ModuleString from the query key of the same name when navigating to this page.
    /// </summary>
    [QueryProperty(nameof(ModuleString), "ModuleString")]
    public class ModulesDrawerManagerViewModel : BaseViewModel
    {
        #region Private & Public variables
        string _moduleString;
        /// <summary>
        /// Built once by Build_View_Properties and shown again whenever the properties entry is
        /// tapped.
        /// </summary>
        ContentView View_Properties;

        public string ModuleString
        {
            get => _moduleString;
            set
            {
                try
                {
                    // A null query value is treated as an empty string before unescaping.
                    _moduleString = Uri.UnescapeDataString(value ?? string.Empty);
                    _moduleString = ReplaceSpecialCharactersToDeserialize(_moduleString);

                    // Only the first value creates the module and the views; later assignments
                    // just update the stored string.
                    if (ModuleSelected == null)
                    {
                        ModuleSelected = JsonConvert.DeserializeObject<ModuleClass>(_moduleString);

                        BuildViews();
                    }
                }
                catch (Exception ex)
                {
                    // Tracked without the extra App Center data used elsewhere in this class.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                    // Without a module the page goes back once Shell has shown it.
                    if (ModuleSelected == null)
                        Device.BeginInvokeOnMainThread(BuildViews);
                }
            }
        }

        APIServices api;
        #endregion

        #region Constructor
        public ModulesDrawerManagerViewModel()
        {
            api = new APIServices();

            // Matches the drawer entry with Id 0, which starts selected.
            DrawerTitle = Resources.AppResources.Properties;

            // The Ids are the cases handled in PerformDrawerItemTapped, and each Source ends in
            // the four-letter suffix "blue" or "gray" that AdjustDrawer swaps.
            DrawerItems = new ObservableCollection<DrawerItem>
            {
                new DrawerItem
                {
                    Id = 0,
                    Name = Resources.AppResources.Properties,
                    Source = "ic_conn_prop_blue",
                    IsSelected = true,
                    ColorHTML = "#00509F"
                },
                new DrawerItem
                {
                    Id = 1,
                    Name = Resources.AppResources.Links,
                    Source = "ic_conn_link_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                },
                new DrawerItem
                {
                    Id = 2,
                    Name = Resources.AppResources.Attachments,
                    Source = "ic_conn_attach_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                }
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only refreshes the impersonation label; the module arrives through ModuleString instead.
        /// </summary>
        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
                ImpersonateUser = Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
        }

        /// <summary>
        /// With a module, sets the title to its code, builds the properties view and shows it, then
        /// hides the loading dialog after a 250 ms pause; without a module it navigates back and
        /// hides the dialog.
        /// </summary>
        async void BuildViews()
        {
            if (ModuleSelected != null)
            {
                try
                {
                    Title = ModuleSelected.Code;
                    await Build_View_Properties();
                }
                finally
                {
                    if (View_Properties != null)
                    {
                        // The view is assigned on the main thread, while the visibility flag is
                        // set right away.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = View_Properties;
                        });

                        ContentViewVisible = true;
                    }

                    await Task.Delay(250);
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                await Shell.Current.GoToAsync("..");
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Copies the module's fields into Module_Properties for View_Module_Properties. The
        /// translated name, price, category and description come from the catalogue, since they
        /// travelled inside the JSON.
        /// </summary>
        async Task Build_View_Properties()
        {
            Module_Properties ModuleProperties = new Module_Properties();

            ModuleProperties.TemplateID = ModuleSelected.Template.Id;

            ModuleProperties.Images = new System.Collections.Generic.List<ImagesToCarousel>();

            // The carousel always gets at least one item: one URI image per module image (cached
            // one hour), or an "empty.jpg" placeholder flagged IsEmpty when the image list is null
            // or empty.
            try
            {
                if (ModuleSelected.Images != null)
                {
                    foreach (var Image in ModuleSelected.Images)
                    {
                        ModuleProperties.Images.Add(new ImagesToCarousel
                        {
                            PathImage = new UriImageSource
                            {
                                Uri = new Uri(string.Format("https://api.catalogue-images.example/" + "GEOS/Images.aspx?filepath=/Images/Counterparts/{0}/{1}", Image.Id, HttpUtility.UrlEncode(Image.FileName))),
                                CacheValidity = TimeSpan.FromHours(1),
                            },
                            IsEmpty = false,
                        });
                    }

                    if (ModuleProperties.Images.Count == 0)
                    {
                        ModuleProperties.Images.Add(new ImagesToCarousel
                        {
                            PathImage = "empty.jpg",
                            IsEmpty = true
                        });
                    }
                }
                else
                {
                    ModuleProperties.Images.Add(new ImagesToCarousel
                    {
                        PathImage = "empty.jpg",
                        IsEmpty = true
                    });
                }

                ModuleProperties.Name = ModuleSelected.NameTranslated;
                ModuleProperties.PriceToDisplay = ModuleSelected.PriceToDisplay;
                ModuleProperties.Category = ModuleSelected.TemplateTranslated;
                ModuleProperties.Description = ModuleSelected.DescriptionTranslated;
                ModuleProperties.SupportedWays = ModuleSelected.SupportedWays;
                ModuleProperties.SupportedDetections = ModuleSelected.SupportedDetections;
                ModuleProperties.SupportedOptions = ModuleSelected.SupportedOptions;
            }
            catch (Exception ex)
            {
                // On failure the user is alerted, the error is tracked and the page navigates
                // back.
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Some error occurred loading properties view, please contact support !", Resources.AppResources.Ok);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // The view is created in finally, so it exists even when copying stopped partway
                // through.
                if (ModuleProperties != null)
                {
                    View_Properties = new View_Module_Properties(ModuleProperties);
                }
            }
        }
        #endregion

        #region Drawer Items
        public ObservableCollection<DrawerItem> DrawerItems
        {
            get => _drawerItems;
            set
            {
                SetProperty(ref _drawerItems, value);
            }
        }
        ObservableCollection<DrawerItem> _drawerItems;

        public ModuleClass ModuleSelected
        {
            get => _moduleSelected;
            set
            {
                SetProperty(ref _moduleSelected, value);
            }
        }
        ModuleClass _moduleSelected;

        public string DrawerTitle
        {
            get => _drawerTitle;
            set
            {
                SetProperty(ref _drawerTitle, value);
            }
        }
        string _drawerTitle;

        Command drawerItemTapped;
        public System.Windows.Input.ICommand DrawerItemTapped => drawerItemTapped ?? (drawerItemTapped = new Command<DrawerItem>(PerformDrawerItemTapped));

        /// <summary>
        /// Taps on the already selected entry are ignored. The content is hidden while the view is
        /// swapped, then shown again and the drawer title set to the entry's name.
        /// </summary>
        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(50);

                await AdjustDrawer(item.Id);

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
                            // Links and attachments views are rebuilt from the module on every
                            // tap, unlike the cached properties view.
                            ContentView = new View_Module_Links(ModuleSelected.Links);
                        });

                        break;

                    case 2:

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new View_Module_Attachments(ModuleSelected.Attachments);
                        });

                        break;
                }

                ContentViewVisible = true;
                DrawerTitle = item.Name;
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Marks the entry with the given Id as selected and only resets entries that were selected
        /// before. The last four characters of Source are replaced, so "ic_conn_link_gray" becomes
        /// "ic_conn_link_blue".
        /// </summary>
        async Task AdjustDrawer(int idSelected)
        {
            try
            {
                foreach (var item in DrawerItems)
                {
                    if (item.Id == idSelected)
                    {
                        item.IsSelected = true;
                        item.ColorHTML = "#00509F";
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
                // On any error the user is alerted, the error is tracked and the page navigates
                // back.
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, Resources.AppResources.Error_TryAgainOrContactSupport, Resources.AppResources.Ok);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
        }
        #endregion

        #region Views Drawer
        public ContentView ContentView
        {
            get => _contentView;
            set
            {
                SetProperty(ref _contentView, value);
            }
        }
        ContentView _contentView;

        /// <summary>
        /// Stays false while PerformDrawerItemTapped switches views, and is set to true once a view
        /// has been assigned.
        /// </summary>
        public bool ContentViewVisible
        {
            get => _contectViewVisible;
            set
            {
                SetProperty(ref _contectViewVisible, value);
            }
        }
        bool _contectViewVisible;
        #endregion
    }
}

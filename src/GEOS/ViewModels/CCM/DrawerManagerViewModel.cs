/*
 * Shows one connector's details in a drawer of six sections: Properties, Part Numbers,
 * Accessories, Links, Attachments and Stock. Shell hands the connector in as an escaped JSON query
 * value. The ConnectorString setter unescapes and deserializes it and sets the page title, then
 * BuildViews fills image sources for links and accessories, builds the Properties view and hides
 * the loading dialog. Tapping a drawer item moves the highlight through AdjustDrawer and swaps
 * ContentView. Properties reuses the view built at load, the next four sections get a fresh view
 * on each tap, and Stock first loads company data once to assign plant flags.
 */
namespace GEOS.ViewModels.CCM
{
    using Acr.UserDialogs;
    using GEOS.Models;
    using GEOS.Models.CCM;
    using GEOS.Services;
    using GEOS.ViewModels.Common;
    using GEOS.Views;
    using GEOS.Views.CCM;
    using GEOS.Views.CCM.Drawer_Views;
    using Microsoft.AppCenter.Crashes;
    using Newtonsoft.Json;
    using Rg.Plugins.Popup.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// Maps the Shell query parameter of the same name onto ConnectorString, so the setter below
    /// runs while navigating to this page.
    /// </summary>
    [QueryProperty(nameof(ConnectorString), nameof(ConnectorString))]
    public class DrawerManagerViewModel : BaseViewModel
    {
        private string _connectorString;
        /// <summary>
        /// Built once by Build_View_Properties and reused each time the Properties section is
        /// chosen again.
        /// </summary>
        private ContentView View_Properties = null;
        /// <summary>
        /// Company list fetched on the first Stock tap that has samples; kept for later taps, and
        /// left null after a failed request so the next tap retries.
        /// </summary>
        private CompaniesModel CompanyResponse = null;
        /// <summary>
        /// Created in the constructor; supplies the base URL for commercial images and the company
        /// request.
        /// </summary>
        private APIServices api;
        private string _drawerTitle;
        private Connector _connectorSelected;
        private ContentView _contentView;
        private bool _contectViewVisible;
        private Command drawerItemTapped;
        private ObservableCollection<DrawerItem> _drawerItems;

        public string ConnectorString
        {
            get
            {
                return this._connectorString;
            }

            set
            {
                try
                {
                    // A null value becomes an empty string first, because Uri.UnescapeDataString
                    // throws on null; the result then goes through the base class's
                    // ReplaceSpecialCharactersToDeserialize before parsing.
                    this._connectorString = Uri.UnescapeDataString(value ?? string.Empty);
                    this._connectorString = this.ReplaceSpecialCharactersToDeserialize(this._connectorString);

                    // Only the first successful deserialization is kept; later values still
                    // overwrite the stored string but leave the connector, title and views
                    // unchanged.
                    if (this.ConnectorSelected == null)
                    {
                        this.ConnectorSelected = JsonConvert.DeserializeObject<Connector>(this._connectorString);
                        this.Title = this.ConnectorSelected.Reference;
                        // BuildViews is async void and not awaited, so the setter returns before
                        // the views exist, and exceptions raised inside BuildViews do not reach
                        // this catch.
                        this.BuildViews();
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    UserDialogs.Instance.HideLoading();
                    // Without a connector there is nothing to show, so the page goes back once
                    // Shell has shown it.
                    Device.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync(".."));
                }
            }
        }

        public DrawerManagerViewModel()
        {
            this.api = new APIServices();

            this.DrawerTitle = Resources.AppResources.Properties;
            // Ids 0 to 5 match the cases in PerformDrawerItemTapped, and every Source ends in
            // "blue" or "gray" for AdjustDrawer's four-character swap. Properties starts selected
            // because BuildViews shows that view first.
            this.DrawerItems = new ObservableCollection<DrawerItem>()
            {
                new DrawerItem() { Id = 0, Name = Resources.AppResources.Properties, Source = "ic_conn_prop_blue", IsSelected = true, ColorHTML = "#00509F" },
                new DrawerItem() { Id = 1, Name = Resources.AppResources.ConnectorPartNumbers, Source = "ic_conn_partN_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 2, Name = Resources.AppResources.Accessories, Source = "ic_conn_accessories_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 3, Name = Resources.AppResources.Links, Source = "ic_conn_link_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 4, Name = Resources.AppResources.Attachments, Source = "ic_conn_attach_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 5, Name = Resources.AppResources.Stock, Source = "ic_conn_stock_gray", IsSelected = false, ColorHTML = "#FF747474" },
            };
        }

        public void OnAppearing()
        {
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (this.IsImpersonate)
            {
                this.ImpersonateUser = Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        private async void BuildViews()
        {
            // Each link gets an image source built from the picture type, link reference and file
            // name joined by "/" and URL-encoded as one value, so the slashes are encoded too;
            // CacheValidity of 0.25 hours is fifteen minutes.
            if (this.ConnectorSelected.Links != null && this.ConnectorSelected.Links.Count > 0)
            {
                // Create the URL address to access the Images.aspx file
                foreach (Link link in this.ConnectorSelected.Links)
                {
                    link.ImageURL = new UriImageSource() { Uri = new Uri("https://api.connectorhub.example/GEOS/Images.aspx?filepath=/Connector%20Visual%20Aids/Connectors/" + HttpUtility.UrlEncode(link.Picture.Type + "/" + link.Reference + "/" + link.Picture.FileName)), CacheValidity = TimeSpan.FromHours(.25) };
                }
            }

            if (this.ConnectorSelected.Accessories != null && this.ConnectorSelected.Accessories.Count > 0)
            {
                // Create the URL address to access the Images.aspx file
                foreach (Accessory accessorie in this.ConnectorSelected.Accessories)
                {
                    // An accessory gets an image only when its Image Id is non-zero and matches an
                    // entry in the connector's Images; otherwise ImageURL keeps its earlier value.
                    // The path uses the connector's reference, not the accessory's.
                    if (accessorie.Image != null && accessorie.Image.Id != 0)
                    {
                        // Find the correct image
                        var imageFound = this.ConnectorSelected.Images?.Where(i => i.Id == accessorie.Image.Id).FirstOrDefault();
                        if (imageFound != null)
                        {
                            accessorie.ImageURL = new UriImageSource() { Uri = new Uri("https://api.connectorhub.example/GEOS/Images.aspx?filepath=/Connector%20Visual%20Aids/Connectors/" + HttpUtility.UrlEncode(imageFound.Type + "/" + this.ConnectorSelected.Reference + "/" + imageFound.FileName)), CacheValidity = TimeSpan.FromHours(.25) };
                        }
                    }
                }
            }

            // The Properties view is awaited and built before the assignment, which is queued to
            // the main thread while ContentViewVisible is set right away on the current one.
            await this.Build_View_Properties();
            Device.BeginInvokeOnMainThread(() => this.ContentView = this.View_Properties);

            this.ContentViewVisible = true;

            // Reached only if every step above completed; an exception escaping this async void
            // method skips the HideLoading call.
            await Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Build view 0 - Properties
        /// </summary>
        private async Task Build_View_Properties()
        {
            // res is created before the try, so the finally always has an object and always builds
            // View_Properties, even after an error, from whatever fields were filled by then.
            Connector_Properties res = new Connector_Properties();
            res.CommercialImages = new List<ImagesToCarousel>();

            try
            {
                // Check if there are any images
                if (this.ConnectorSelected.Images != null)
                {
                    // Obtain all commercial images
                    foreach (var item in this.ConnectorSelected.Images)
                    {
                        // Case-sensitive match: only images whose Type is exactly "COMMERCIAL" go
                        // into the carousel. These use the API's base URL and an hour of caching
                        // instead of fifteen minutes.
                        if (item.Type.Equals("COMMERCIAL"))
                        {
                            res.CommercialImages.Add(
                                new ImagesToCarousel()
                                {
                                    PathImage = new UriImageSource()
                                    {
                                        Uri = new Uri(this.api.GetURLString() + "Images.aspx?filepath=/Connector%20Visual%20Aids/Connectors/" + HttpUtility.UrlEncode(item.Type + "/" + this.ConnectorSelected.Reference + "/" + item.FileName)),
                                        CacheValidity = TimeSpan.FromHours(1),
                                    },
                                    IsEmpty = false
                                });
                        }
                    }

                    // Check if howver we have images added in list
                    if (res.CommercialImages.Count < 1)
                    {
                        // The carousel always gets at least one entry: an "empty.jpg" placeholder
                        // flagged IsEmpty when no image is commercial, or, in the else branch,
                        // when Images is null.
                        res.CommercialImages.Add(new ImagesToCarousel() { PathImage = "empty.jpg", IsEmpty = true });
                    }
                }
                else
                {
                    res.CommercialImages.Add(new ImagesToCarousel() { PathImage = "empty.jpg", IsEmpty = true });
                }

                // Family is read without a check, so a null Family throws and sends control to the
                // catch; SubFamily and Partner are optional and stay unset when null.
                res.Family = this.ConnectorSelected.Family.Name;

                if (this.ConnectorSelected.SubFamily != null)
                {
                    res.SubFamily = this.ConnectorSelected.SubFamily.Name;
                }

                if (this.ConnectorSelected.Partner != null)
                {
                    res.Partner = this.ConnectorSelected.Partner;
                }

                res.Gender = this.ConnectorSelected.GenderProperties;
                res.Reference = this.ConnectorSelected.Reference;
                res.Cavities = this.ConnectorSelected.Cavities;
                res.Color = this.ConnectorSelected.Color;
                res.Sealed = this.ConnectorSelected.Sealed;
                res.Remarks = this.ConnectorSelected.Remarks;
                res.IsCanceled = this.ConnectorSelected.IsCanceled;
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Some error occurred loading properties view, please contact support !", Resources.AppResources.Ok);
                Crashes.TrackError(e, await this.SendDataToAppCenter());
                // After navigating back, the finally still builds the view from the partly filled
                // res, and BuildViews goes on to assign it.
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                if (res != null)
                {
                    this.View_Properties = new View_ConnectorProperties(res);
                    await Task.Delay(100);
                }
            }
        }

        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            // A tap on the section already shown is ignored.
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(50);

                await this.AdjustDrawer(item.Id);

                // Remove old View
                this.ContentViewVisible = false;

                // Cases 1 to 4 build a new view from the connector's data on every tap, while only
                // Properties is cached. The lambdas run later on the main thread and read
                // ConnectorSelected at that moment.
                switch (item.Id)
                {
                    case 0: // Properties
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ContentView = this.View_Properties;
                        });
                        break;
                    case 1: // Part Numbers
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ContentView = new View_ConnPartNumbers(this.ConnectorSelected.PartNumbers);
                        });
                        break;
                    case 2: // Accessories
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ContentView = new View_ConnectorAccessories(this.ConnectorSelected.Accessories);
                        });
                        break;
                    case 3: // Links
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ContentView = new View_ConnectorLinks(this.ConnectorSelected.Links);
                        });
                        break;
                    case 4: // Attachments
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each document gets the PDF icon, then the first image of Type
                            // "WINTESTEM", if any, is appended as an extra entry with Id 0 and a
                            // zip icon; three documents plus such an image give four entries.
                            var docList = new List<Document>();
                            // DOCUMENTS
                            if (this.ConnectorSelected.Documents != null)
                            {
                                foreach (var doc in this.ConnectorSelected.Documents)
                                {
                                    doc.ImageSource = "pdf_image.png";
                                    docList.Add(doc);
                                }
                            }

                            // WINTESTEM
                            var imageFound = this.ConnectorSelected.Images?.Where(i => i.Type.Equals("WINTESTEM")).FirstOrDefault();
                            if (imageFound != null)
                            {
                                docList.Add(new Document() { Id = 0, Owner = new Owner() { Name = "TELTAREX" }, Type = new Models.CCM.Type() { Name = imageFound.Type }, ImageSource = "ic_zip.png" });
                            }

                            this.ContentView = new View_ConnectorAttachments(docList, this.ConnectorSelected.Reference, this.ConnectorSelected.Id);
                        });
                        break;
                    case 5: // Stock
                        // try/finally means the Stock view is queued even if BuildStockView
                        // throws; the exception then continues out of this method after the view
                        // is queued.
                        try
                        {
                            await this.BuildStockView();
                        }
                        finally
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.ContentView = new View_ConnectorStock(this.ConnectorSelected.Samples);
                            });
                        }

                        break;
                }

                // Set right after the cases only queue their assignments, so the flag can turn
                // true before the new ContentView is applied on the main thread.
                this.ContentViewVisible = true;
                this.DrawerTitle = item.Name;

                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Adjust the selection color and image.
        /// </summary>
        /// <param name="idSelected">Id selected item</param>
        private async Task AdjustDrawer(int idSelected)
        {
            // The catch shows an alert, reports to App Center and navigates back one level; the
            // finally adds a 150 ms pause in every case.
            try
            {
                try
                {
                    foreach (var item in this.DrawerItems)
                    {
                        if (item.Id == idSelected)
                        {
                            item.IsSelected = true;
                            item.ColorHTML = "#00509F";
                            // Swaps the four-character suffix: "ic_conn_partN_gray" becomes
                            // "ic_conn_partN_blue".
                            item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                        }
                        else
                        {
                            // Only the previously selected item is reset to the unselected colour
                            // and gray icon.
                            if (item.IsSelected)
                            {
                                item.IsSelected = false;
                                item.ColorHTML = "#FF747474";
                                item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Some error occurred, please contact support !", Resources.AppResources.Ok);
                    Crashes.TrackError(ex, await this.SendDataToAppCenter());
                    await Shell.Current.GoToAsync("..");
                }
            }
            finally
            {
                await Task.Delay(150);
            }
        }

        private async Task BuildStockView()
        {
            // Check if we have samples
            if (this.ConnectorSelected.Samples != null && this.ConnectorSelected.Samples.Count > 0
                && this.CompanyResponse == null)
            {
                try
                {
                    // On failure the no-connection popup is pushed with the exception and the
                    // error is reported; CompanyResponse stays null.
                    this.CompanyResponse = await this.api.CompaniesInfo();
                }
                catch (Exception ex)
                {
                    var popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup);
                    Crashes.TrackError(ex, await this.SendDataToAppCenter());
                }
                finally
                {
                    // Runs after success and after a handled failure; without a response no sample
                    // is changed.
                    if (this.CompanyResponse != null)
                    {
                        // Setup the flags
                        foreach (var item in this.ConnectorSelected.Samples)
                        {
                            foreach (var comp in this.CompanyResponse.Companies)
                            {
                                // Picks the first company whose Abbreviation equals the sample's
                                // Plant exactly and whose IsCompany is 1. For example, CountryISO2
                                // "ES" gives "flag_ES". Samples with no match keep their earlier
                                // FlagPlantSource.
                                if (comp.Abbreviation.Equals(item.Plant) && comp.IsCompany == 1)
                                {
                                    item.FlagPlantSource = "flag_" + comp.CountryISO2;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #region ATTRIBUTES

        public string DrawerTitle
        {
            get
            {
                return this._drawerTitle;
            }

            set
            {
                this.SetProperty(ref this._drawerTitle, value);
            }
        }

        /// <summary>
        /// Set once from the query string; the section views read its collections directly rather
        /// than copies made here.
        /// </summary>
        public Connector ConnectorSelected
        {
            get
            {
                return this._connectorSelected;
            }

            set
            {
                this.SetProperty(ref this._connectorSelected, value);
            }
        }

        public ContentView ContentView
        {
            get
            {
                return this._contentView;
            }

            set
            {
                this.SetProperty(ref this._contentView, value);
            }
        }

        /// <summary>
        /// Hidden at the start of each section switch and shown again once the new view has been
        /// queued.
        /// </summary>
        public bool ContentViewVisible
        {
            get
            {
                return this._contectViewVisible;
            }

            set
            {
                this.SetProperty(ref this._contectViewVisible, value);
            }
        }

        public ObservableCollection<DrawerItem> DrawerItems
        {
            get
            {
                return this._drawerItems;
            }

            set
            {
                this.SetProperty(ref this._drawerItems, value);
            }
        }

        #endregion

        #region COMMANDS

        public ICommand DrawerItemTapped
        {
            get
            {
                if (this.drawerItemTapped == null)
                {
                    // Typed command receiving the tapped DrawerItem; created on first read and
                    // cached.
                    this.drawerItemTapped = new Command<DrawerItem>(this.PerformDrawerItemTapped);
                }

                return this.drawerItemTapped;
            }
        }

        #endregion
    }
}

/*
 * Shows a module's properties: an image carousel, the name, the seller plant and price taken from
 * stored preferences, the category, the description, and up to three tabs (ways, detections,
 * options), each backed by its own grid. The constructor fills these controls, drops any tab whose
 * collection is empty, highlights the first remaining tab and shows only that tab's grid. Tapping
 * a tab highlights it, greys the others and switches which grid is visible. Tapping an image opens
 * a full-screen popup unless the first image was flagged as empty.
 */
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Views.CCM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GEOS.Resources.AppResources;
using FFImageLoading.Forms;
using Color = Xamarin.Forms.Color;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Module_Properties : ContentView
    {
        /// <summary>
        /// Tabs bound to Tabs_CollectionView, with Id 0 for ways, 1 for detections and 2 for
        /// options; Ids stay fixed as entries are removed, so a tab's position need not equal its
        /// Id.
        /// </summary>
        public ObservableCollection<TabModel> TabList;
        private string ModuleName;
        /// <summary>
        /// Set from the first image only; while true, Image_Tapped opens no popup.
        /// </summary>
        private bool ImageIsEmpty = false;

        public View_Module_Properties(Module_Properties properties)
        {
            // Every tab starts silver and unbolded; the constructor highlights the first surviving
            // one further down.
            TabList = new ObservableCollection<TabModel> {
               new TabModel() { Id = 0, Name = Ways, Color = Color.Silver, FontAttributes = FontAttributes.None},
               new TabModel() { Id = 1, Name = Detections, Color = Color.Silver, FontAttributes = FontAttributes.None},
               new TabModel() { Id = 2, Name = Options, Color = Color.Silver, FontAttributes = FontAttributes.None}
             };

            // Must run before any named control such as Carousel or Name is used, since it creates
            // them.
            InitializeComponent();

            Carousel.ItemsSource = properties.Images;

            // Reads element 0, so properties.Images must hold at least one item.
            if (properties.Images[0].IsEmpty)
                ImageIsEmpty = true;

            if (properties.Images.Count > 1)
                IndicatorView.IsVisible = true;
            else
                IndicatorView.IsVisible = false;

            // The name is also kept for the popup that Image_Tapped opens.
            Name.Text = ModuleName = properties.Name;

            // Falls back to "EAES" and "flag_ES" when the preferences were never stored.
            seller.SelectedItem = new EnumeratedItem
            {
                Namel18N = Preferences.Get("PreferedPlant_PCM", "EAES"),
                ImagePath = Preferences.Get("PreferedPlantCountryFlag_PCM", "flag_ES") + ".png"
            };      

            // A price of "-" shows the unavailable-price control in place of the price picker.
            if (properties.PriceToDisplay.Equals("-"))
            {
                isUnavailablePrice.IsVisible = true;
                isPriceAvailable.IsVisible = false;
            }
            else
            {
                isUnavailablePrice.IsVisible = false;
                isPriceAvailable.IsVisible = true;
                // The flag file comes from the currency code, so "EUR" gives "flag_EUR.png".
                isPriceAvailable.SelectedItem = new EnumeratedItem
                {
                    Namel18N = properties.PriceToDisplay,
                    ImagePath = string.Format("flag_{0}.png", Preferences.Get("PrefCurrency", "EUR"))
                };
            }

            Category.Text = properties.Category;

            Description.Text = properties.Description;

            // All grids start hidden; only the focused tab's grid is made visible at the end.
            gridView_ways.IsVisible = false;
            gridView_detections.IsVisible = false;
            gridView_options.IsVisible = false;

            // Template 24 drops the ways tab whatever the ways count; ways is still at index 0
            // here, so RemoveAt(0) removes exactly that tab.
            if (properties.TemplateID == 24)
            {
                TabList.RemoveAt(0); //Remove Ways tab
                Category.IsVisible = false;
            }
            else
                if (properties.SupportedWays.Count > 0)
            {
                gridView_ways.ItemsSource = properties.SupportedWays;
                // With 3 ways, for example, the tab label gains " (3)".
                TabList[0].Name += string.Format(" ({0})", properties.SupportedWays.Count);
            }
            else
                TabList.RemoveAt(0);


            // Found by Id rather than by index because the ways tab may already be gone; nothing
            // before this removes detections, so Single finds exactly one.
            var TabDetections = TabList.Single(t => t.Id == 1);

            if (properties.SupportedDetections.Count > 0)
            {
                gridView_detections.ItemsSource = properties.SupportedDetections;
                TabDetections.Name += string.Format(" ({0})", properties.SupportedDetections.Count);
            }
            else
                TabList.Remove(TabDetections);


            var TabOptions = TabList.Single(t => t.Id == 2);

            if (properties.SupportedOptions.Count > 0)
            {
                gridView_options.ItemsSource = properties.SupportedOptions;
                TabOptions.Name += string.Format(" ({0})", properties.SupportedOptions.Count);
            }
            else
                TabList.Remove(TabOptions);


            // When all three collections are empty no tab remains, the tab list is never bound and
            // every grid stays hidden.
            if (TabList.Count > 0)
            {
                // With no ways but some detections, the first tab has Id 1, so the detections grid
                // is the one shown.
                var TabToFocus = TabList.FirstOrDefault();
                TabToFocus.Color = BlueCompany;
                TabToFocus.FontAttributes = FontAttributes.Bold;
                Tabs_CollectionView.ItemsSource = TabList;

                switch (TabToFocus.Id)
                {
                    case 0:
                        gridView_ways.IsVisible = true;
                        break;
                    case 1:
                        gridView_detections.IsVisible = true;
                        break;
                    case 2:
                        gridView_options.IsVisible = true; ;
                        break;
                }
            }
        }

        private async void Image_Tapped(object sender, EventArgs e)
        {
            if (!ImageIsEmpty)
            {
                CachedImage Pic = (CachedImage)sender;

                PopUp_FullScreenImage PopUp = new PopUp_FullScreenImage(ModuleName, Pic, null);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(PopUp);
            }
        }

        private void TabView_Tapped(object sender, EventArgs e)
        {
            // The tap parameter carries the tab Id as text, parsed through short into an int.
            int Id = short.Parse((((TappedEventArgs)e).Parameter).ToString());

            foreach (TabModel Tab in TabList)
            {
                if (Tab.Id == Id)
                {
                    // Tapping the tab that is already active leaves the loop early and changes
                    // nothing.
                    if (Tab.FontAttributes == FontAttributes.Bold)
                        break;
                    else
                    {
                        Tab.FontAttributes = FontAttributes.Bold;
                        Tab.Color = BlueCompany;
                        switch (Tab.Id)
                        {
                            case 0:
                                // Visibility changes are queued on the main thread and not
                                // awaited, so the handler returns before they apply.
                                Device.InvokeOnMainThreadAsync(() =>
                                {
                                    gridView_ways.IsVisible = true;
                                    gridView_detections.IsVisible = false;
                                    gridView_options.IsVisible = false;
                                });
                                break;
                            case 1:
                                Device.InvokeOnMainThreadAsync(() =>
                                {
                                    gridView_ways.IsVisible = false;
                                    gridView_detections.IsVisible = true;
                                    gridView_options.IsVisible = false;
                                });
                                break;
                            case 2:
                                Device.InvokeOnMainThreadAsync(() =>
                                {
                                    gridView_ways.IsVisible = false;
                                    gridView_detections.IsVisible = false;
                                    gridView_options.IsVisible = true;
                                });
                                break;
                        }
                    }
                }
                else
                {
                    // Every other tab is reset, which keeps only one tab bold and blue at a time.
                    Tab.Color = Color.Silver;
                    Tab.FontAttributes = FontAttributes.None;
                }
            }
        }
    }
}

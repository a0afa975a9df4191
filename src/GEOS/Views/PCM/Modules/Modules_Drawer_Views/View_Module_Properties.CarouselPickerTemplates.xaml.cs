/*
 * Part of a partial view class: it sets a shared color once, switches which of three grids is on
 * screen, and builds two data templates in code. Each Show helper sets all three grids, so only
 * the chosen one stays visible. The carousel template shows one cached image per item and passes
 * the item's image path to a tap handler. The enumerated-item template lays out an icon and a
 * label in one fixed-height row.
 */
using DevExpress.XamarinForms.Editors;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Views.CCM.Drawer_Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
    public partial class View_Module_Properties : ContentView
    {
        static View_Module_Properties()
        {
            // A static constructor runs once, before the type is first used, so every instance
            // sees this same value.
            BlueCompany = Color.FromHex("#00509F");
        }

        private void ShowWaysGrid()
        {
            // All three flags are assigned, so whichever grid was visible before is hidden; adding
            // a fourth grid means updating each Show helper.
            gridView_ways.IsVisible = true;
            gridView_detections.IsVisible = false;
            gridView_options.IsVisible = false;
        }

        private void ShowDetectionsGrid()
        {
            gridView_ways.IsVisible = false;
            gridView_detections.IsVisible = true;
            gridView_options.IsVisible = false;
        }

        private void ShowOptionsGrid()
        {
            gridView_ways.IsVisible = false;
            gridView_detections.IsVisible = false;
            gridView_options.IsVisible = true;
        }

        private DataTemplate CreateCarouselImageTemplate()
        {
            // The factory runs once for each item the carousel creates, so each image gets its own
            // recognizer and bindings.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The recognizer's binding context is the item, so CommandParameter holds that
                // item's path when Image_Tapped fires.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(ImagesToCarousel.PathImage));
                tapGesture.Tapped += Image_Tapped;

                // The placeholder fills the slot until the bound source has loaded.
                var image = new CachedImage
                {
                    LoadingPlaceholder = ImageSource.FromFile("empty.jpg"),
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(CachedImage.SourceProperty, nameof(ImagesToCarousel.PathImage));
                image.GestureRecognizers.Add(tapGesture);
                return image;
            });
        }

        /// <summary>
        /// Static because it reads no instance state.
        /// </summary>
        private static DataTemplate CreateEnumeratedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Column 0 is 50 wide to centre the 30x30 icon, and column 1 takes the rest of the
                // width.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = 33 } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var image = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, nameof(EnumeratedItem.ImagePath));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}

/*
 * Builds the row template for an enumerated item on the attendance manager page. Each row is a
 * grid whose fixed 34-unit first column layers a 32-unit round colored circle under a cached image
 * bound to ImageURL, while a star-sized second column holds a label bound to Namel18N. The color
 * and font size come from FindResource, which checks the page's resources before the
 * application's.
 */
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels.HRM.Attendances;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    public partial class AttendancesManager : ContentPage
    {
        // Row template for an enumerated item: round avatar with its localized name.
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory runs once per row, so every row gets its own grid, views and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5, 3)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var background = new BoxView
                {
                    BackgroundColor = (Color)FindResource("Primary"),
                    HeightRequest = 32,
                    WidthRequest = 32,
                    CornerRadius = new CornerRadius(16),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // No column is set, so the circle sits in column 0 and centers inside the 34-unit
                // cell.
                grid.Children.Add(background);

                var image = new CachedImage
                {
                    LoadingPlaceholder = "ic_userDefault.png",
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
                // Also in column 0, and added after the circle, so the image draws on top of it.
                grid.Children.Add(image);

                var name = new Label
                {
                    FontSize = (double)FindResource("fontBoxes"),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                name.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(name, 1);
                grid.Children.Add(name);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // Page resources win over application resources for the same key, and the application
            // dictionary is read only when the page lacks the key.
            return Application.Current.Resources[key];
        }
    }
}

/*
 * Builds the page's drop-down and menu row templates in code, each a two-column grid with an image
 * on the left and the item's localised name on the right, bound to EnumeratedItem properties. The
 * drop-down template reads its font size and colour through GetStaticResource. That method checks
 * the page's resources first and then the application's, and fails loudly when neither has the
 * key.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.ViewModels.TSM.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services
{
    public partial class ServicesManager : ContentPage
    {
        /// <summary>
        /// Resources are looked up inside the factory, so a missing key throws when a row is
        /// created, not when this template is built.
        /// </summary>
        private DataTemplate CreateDropDownItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(5) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new CachedImage
                {
                    HeightRequest = 27,
                    WidthRequest = 27,
                    LoadingPlaceholder = ImageSource.FromFile("empty.jpg"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The empty.jpg placeholder shows while the image at ImageURL is still loading.
                image.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
                grid.Children.Add(image);

                var label = new Label
                {
                    FontSize = (double)GetStaticResource("dropDownItemFontSize"),
                    TextColor = (Color)GetStaticResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Children.Add places everything in column 0 by default, so without this the label
                // would sit on top of the image.
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// The 40-wide first column leaves room around the 33-wide icon. Menu rows use a plain
        /// Image bound to ImagePath rather than a cached image loaded from a URL.
        /// </summary>
        private DataTemplate CreateMenuItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 33,
                    HeightRequest = 33,
                    VerticalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(EnumeratedItem.ImagePath));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private object GetStaticResource(string key)
        {
            // A key defined on both the page and the application resolves to the page's value.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Throwing here means the caller's unboxing cast, such as (double), never receives
            // null.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

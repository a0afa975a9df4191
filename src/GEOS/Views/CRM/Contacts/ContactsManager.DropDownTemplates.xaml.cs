/*
 * Builds the item templates for the page's drop-down lists: a single text row showing an item's
 * localized name, and a two-column row with an image and a country name. Both templates style
 * their labels with a text color and font size looked up through FindStaticResource. That lookup
 * tries the page's own resources before the application-wide ones.
 */
using GEOS.Models;
using GEOS.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Contacts
{
    public partial class ContactsManager : ContentPage
    {
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory lambda runs once per displayed item, so the resource lookups and
            // bindings are repeated for each cell created.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var label = new Label
                {
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                    Padding = new Thickness(10)
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                grid.Children.Add(label);

                return grid;
            });
        }

        private DataTemplate CreateCountryTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The fixed 33-unit row and 50-unit first column give every country row the same
                // height and image slot; the 30-wide image is centered in that slot.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(Countri.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                // The label fills the star column, and tail truncation keeps long names on one
                // line.
                label.SetBinding(Label.TextProperty, nameof(Countri.Name));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page-level resources are checked first, so they override application resources with
            // the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

/*
 * Builds the row template for currency items in a dropdown: a two-column grid with a 30x30 image
 * bound to Image and a label bound to Code. The label's font size comes from a
 * "dropDownItemFontSize" resource, looked up on the page first and then on the application; if
 * neither has it, the label keeps its default size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DevExpress.XamarinForms.Scheduler;

using GEOS.Models;
using GEOS.ViewModels;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace GEOS.Views
{
    public partial class SettingsPage : ContentPage
    {
        private DataTemplate CreateCurrencyItemTemplate()
        {
            // The factory runs for each realized item, so every row gets its own grid, image and
            // label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 33 }
                    },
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
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                object fontSize;
                if (TryGetResource("dropDownItemFontSize", out fontSize))
                {
                    // The cast expects a boxed double; a resource of another type throws when a
                    // row is created.
                    label.FontSize = (double)fontSize;
                }
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private bool TryGetResource(string key, out object value)
        {
            // Page resources are checked first, so a page entry overrides an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return true;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return true;
            }

            // Reached when both lookups miss or a dictionary is absent; this assignment covers
            // paths where TryGetValue never ran.
            value = null;
            return false;
        }
    }
}

/*
 * Builds, in code, the row template for currency items: a 40-unit-high grid with the item's image
 * centered in a 50-unit column and its code in the remaining width. The label's font size comes
 * from a resource found by FindStaticResource, which looks on the page first and then on the
 * application.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class EditReport : ContentPage
    {
        private DataTemplate CreateCurrencyItemTemplate()
        {
            // The factory runs for each row it creates, so every item gets its own grid, image and
            // label, and the bindings resolve against that row's CurrencyItem.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var image = new Image
                {
                    WidthRequest = 35d,
                    HeightRequest = 35d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                // The font size is cast to double, so the key must resolve to a double; a missing
                // key returns null, and unboxing null throws.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// A key defined on the page wins over the same key defined on the application; when
        /// neither has the key, the method returns null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}

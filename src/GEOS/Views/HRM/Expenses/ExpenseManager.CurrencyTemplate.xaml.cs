/*
 * Builds in code the visual for one currency entry in a dropdown: a single 32-unit row with a
 * 25×25 image bound to the item's Image and a label bound to its Code. The label's font size and
 * colour come from resources, looked up first in the stored parent elements and then in the
 * application. parentValues must be set before LoadDataTemplate runs, or page-level resources are
 * missed. ListItemTemplate only declares fields and an empty constructor.
 */
using System.Collections.Generic;
using GEOS.Models;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Expenses {
    public partial class ExpenseManager : ContentPage {
        private sealed partial class CurrencyItemTemplate
        {
            /// <summary>
            /// Elements searched for resources in array order; when null, the search goes straight
            /// to application resources.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(3, -2.5, 0, -2.5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = 32 });
                // The Auto column fits the 25-wide image, and the Star column gives the label all
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)FindResource("dropDownItemFontSize"),
                    TextColor = (Color)FindResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            }

            /// <summary>
            /// The first match wins, so a key defined on a parent element overrides the same key in
            /// application resources. A missing key throws instead of returning null.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }

        private sealed partial class ListItemTemplate
        {
            internal object[] parentValues;
            internal ExpenseManager root;
            public ListItemTemplate() {}
        }
    }
}

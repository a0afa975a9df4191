/*
 * Builds, in code, the views for two kinds of list item on the page. A currency item is a one-row
 * grid: a 25x25 image bound to Image sits in an auto-width column, and a label bound to Code fills
 * the star column. The label's font size and colour come from resources looked up through the
 * parent elements, then the application. A report item defers to the page's own template and
 * creates its content.
 */
using System.Collections.Generic;
using GEOS.Models;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class ReportsManager : ContentPage
    {
        private sealed partial class CurrencyItemTemplate
        {
            /// <summary>
            /// Searched in array order, so a key found in an earlier entry wins over later entries
            /// and over application resources.
            /// </summary>
            internal object[] parentValues;
            internal ReportsManager root;

            internal object LoadDataTemplate()
            {
                // The negative top and bottom padding lets the content reach 2.5 units past the
                // grid's edges inside the fixed 32-unit row.
                var grid = new Grid
                {
                    Padding = new Thickness(3.0, -2.5, 0.0, -2.5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 25.0,
                    HeightRequest = 25.0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                // Each cast throws if the resource holds a different type, and the lookup throws
                // if the key is undefined.
                label.FontSize = (double)FindResource("dropDownItemFontSize");
                label.TextColor = (Color)FindResource("TextBoxsColor");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object value in parentValues)
                    {
                        // Entries that are null, not VisualElement, or without Resources are
                        // skipped rather than stopping the search.
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object resource))
                        {
                            return resource;
                        }
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appResource))
                {
                    return appResource;
                }

                // Reached only when no parent and no application resource defines the key, so
                // building the template fails.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }

        private sealed partial class ReportItemTemplate
        {
            internal object[] parentValues;
            internal ReportsManager root;

            /// <summary>
            /// One report row, built by the page's report template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The root page must be set before this call. Each call creates fresh content, so
                // rows never share view instances.
                return root.LoadDataTemplate().CreateContent();
            }
        }
    }
}

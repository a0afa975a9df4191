/*
 * Builds in code the item template for the report page's list: an image, a name line and a bold
 * secondary line, then a thin separator. Fonts and colors come from FindStaticResource, which
 * checks page resources before application resources.
 */
namespace GEOS.Views.TSM.Reports {
    using System;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    
    
    public partial class TSM_EditReportPage : ContentPage {
        
        private DataTemplate LoadDataTemplate() {
            // The factory runs once per displayed item, so the lookups and bindings below repeat
            // for each item, and a missing resource key throws only when items render.
            return new DataTemplate(() => {
                var grid = new Grid {
                    Padding = new Thickness(5),
                    Margin = new Thickness(0, 0, 0, -2.5)
                };
                // Rows zero and one size to their text; row two is a fixed half-unit strip holding
                // only the separator. Column zero fits the 27-unit image and column one takes the
                // rest.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new CachedImage {
                    HeightRequest = 27,
                    WidthRequest = 27,
                    LoadingPlaceholder = "empty.jpg",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // With no row span, the image stays in row zero beside the name.
                image.SetBinding(CachedImage.SourceProperty, "ImageURL");
                grid.Children.Add(image);

                var nameLabel = new Label {
                    FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Namel18N");
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                var utilDataLabel = new Label {
                    FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                    TextColor = Color.DarkGray,
                    Margin = new Thickness(0, -10, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };
                utilDataLabel.SetBinding(Label.TextProperty, "UtilData");
                Grid.SetColumn(utilDataLabel, 1);
                Grid.SetRow(utilDataLabel, 1);
                grid.Children.Add(utilDataLabel);

                var separator = new BoxView {
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(separator, 2);
                // Spanning both columns runs the line under the image and the text.
                Grid.SetColumnSpan(separator, 2);
                grid.Children.Add(separator);

                return grid;
            });
        }

        /// <summary>
        /// Returns the first match found; the casts at the call sites throw if the stored value is
        /// not a double or Color.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new InvalidOperationException("StaticResource not found for key " + key);
        }
    }
}

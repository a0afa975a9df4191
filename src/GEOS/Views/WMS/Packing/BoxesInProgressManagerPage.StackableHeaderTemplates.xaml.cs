/*
 * Builds, in code, two DataTemplates for this page: rows for enumerated items and rounded headers
 * for groups of box states. Each template is a factory lambda, so every realized item gets its own
 * fresh views bound to that item. The group header template resolves its colour converter by key
 * through FindConverter, which looks in the page's resources before the application's. The lookup
 * runs each time a header view is built, not when the template is created, so the converter only
 * has to be registered by then.
 */
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels.WMS.Packing;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace GEOS.Views.WMS.Packing
{
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        // Row of an enumerated item: colour marker with a shadowed box under it, and the translated name.
        private static DataTemplate CreateEnumeratedItemTemplate()
        {
            // The lambda runs once per realized item, and the item becomes the binding context of
            // the views it returns.
            return new DataTemplate(() =>
            {
                // A fixed 30-by-30 cell holds the markers, and the star column gives the rest of
                // the width to the name.
                var grid = new Grid
                {
                    Padding = new Thickness(5, 2, 2, 2),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 30 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 30 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // Two 5-unit rows stacked and centred vertically inside the 30-unit row.
                var markers = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 5 },
                        new RowDefinition { Height = 5 }
                    },
                    VerticalOptions = LayoutOptions.Center
                };

                var colorBox = new BoxView
                {
                    WidthRequest = 15,
                    CornerRadius = 2,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The item's ImagePath value, not a colour-named property, is what drives this
                // marker's colour.
                colorBox.SetBinding(VisualElement.BackgroundColorProperty, nameof(EnumeratedItem.ImagePath));
                markers.Children.Add(colorBox);

                var shadowBox = new BoxView
                {
                    BackgroundColor = Color.White,
                    WidthRequest = 15,
                    CornerRadius = 2,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // Attached ShadowEffect values give the white box a black shadow of radius 2 at
                // full opacity.
                shadowBox.SetValue(ShadowEffect.RadiusProperty, 2d);
                shadowBox.SetValue(ShadowEffect.OpacityProperty, 1d);
                shadowBox.SetValue(ShadowEffect.ColorProperty, Color.Black);
                // Without row 1 the shadow box would sit in row 0 on top of the colour box.
                Grid.SetRow(shadowBox, 1);
                markers.Children.Add(shadowBox);

                grid.Children.Add(markers);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                return grid;
            });
        }

        // Header of a group of box states; its colour follows the selection.
        private DataTemplate CreateBoxesStatesGroupTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    Margin = new Thickness(0, 8, 0, 8),
                    CornerRadius = 16,
                    HasShadow = false
                };
                // FindConverter returns null when the key is in neither resource dictionary, and
                // the binding is then built with that null converter.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(nameof(GroupedBoxesStates.IsSelected),
                        converter: FindConverter("isSelectedToColorConverter")));

                var keyLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                keyLabel.SetBinding(Label.TextProperty, nameof(GroupedBoxesStates.GroupKey));

                frame.Content = keyLabel;
                return frame;
            });
        }

        /// <summary>
        /// The page's own resources win over the application's. If the page holds the key but its
        /// value is not an IValueConverter, null is returned and the application resources are
        /// never searched.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            // The null-conditional guards against Application.Current being null.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;

            return null;
        }
    }
}

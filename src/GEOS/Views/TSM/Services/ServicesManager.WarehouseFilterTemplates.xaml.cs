/*
 * Builds, in code, the two item templates the page uses: warehouse rows with a fixed icon beside a
 * localized name, and filter chips whose close icon removes that chip. Colours and font size come
 * from dynamic resources, so theme changes reach existing items. The chip's remove tap passes the
 * chip's own data to the RemoveFromFilter command, which is found on the page's
 * ServicesManagerViewModel.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels.TSM.Services;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Effects;
using DevExpress.XamarinForms.Core.Internal;
using DevExpress.XamarinForms.DataGrid;

namespace GEOS.Views.TSM.Services
{
    public partial class ServicesManager : ContentPage
    {
        private DataTemplate CreateWarehouseItemTemplate()
        {
            // The factory lambda runs once per realized item, so each row gets its own grid, image
            // and label and nothing is shared between rows.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(3, -2.5, 0, -2.5),
                    RowDefinitions = { new RowDefinition { Height = 32 } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var icon = new Image
                {
                    Source = "ic_warehouse",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(icon, 0);
                grid.Children.Add(icon);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is a property name, so each item's binding context must expose
                // Namel18N; nameof keeps the path in step with a rename of EnumeratedItem's
                // property.
                nameLabel.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Dynamic resources are re-resolved whenever the matching dictionary entry
                // changes, unlike a one-time StaticResource lookup.
                nameLabel.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                return grid;
            });
        }

        private DataTemplate CreateFilterBalloonTemplate()
        {
            // Both columns are Auto, so a chip's width follows its text plus the 14-unit icon and
            // its margins rather than the available space.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = { new RowDefinition { Height = 28 } }
                };

                var background = new BoxView
                {
                    CornerRadius = 12
                };
                background.SetDynamicResource(BackgroundColorProperty, "Primary");
                // Spanning both columns puts the rounded box behind the text and the close icon,
                // so the chip reads as one pill.
                Grid.SetColumnSpan(background, 2);
                grid.Children.Add(background);

                var valueLabel = new Label
                {
                    TextColor = Color.White,
                    Margin = new Thickness(12.5, 0, 2.5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                valueLabel.SetBinding(Label.TextProperty, nameof(FilterBallon.ValueToDisplay));
                // The label has no column set, so it sits in column 0.
                grid.Children.Add(valueLabel);

                var closeIcon = new Image
                {
                    Source = "ic_closeWhite.png",
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14,
                    HeightRequest = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(closeIcon, 1);
                // Dimming to 0.2 opacity while pressed is the only tap feedback the icon gets.
                TouchEffect.SetPressedOpacity(closeIcon, 0.2);

                var removeTap = new TapGestureRecognizer();
                // "." binds the parameter to the chip's own binding context, the FilterBallon
                // itself, so the command knows which chip to remove.
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The chip's context has no RemoveFromFilter, so the binding climbs to the nearest
                // ancestor whose BindingContext is a ServicesManagerViewModel; with no such
                // ancestor the command stays null and a tap does nothing.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("RemoveFromFilter",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ServicesManagerViewModel))));
                closeIcon.GestureRecognizers.Add(removeTap);
                grid.Children.Add(closeIcon);

                return grid;
            });
        }
    }
}

/*
 * Builds the item template for the active-filter chips on the catalogue manager page. Each chip
 * binds to one FilterBallon item, shows its ValueToDisplay text on a rounded "Primary" background,
 * and has a close icon. Tapping the icon runs the RemoveFromFilter command of the enclosing
 * CCatalogueManagerViewModel and passes the chip's own item as the parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using GEOS.ViewModels;
using GEOS.ViewModels.CCM;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.Effects;

namespace GEOS.Views.CCM
{
    public partial class CCatalogueManager : ContentPage
    {
        // Chip shown for each active filter, with a close icon that removes it.
        private DataTemplate CreateFilterBalloonTemplate()
        {
            // The factory runs once per item, so each chip gets its own grid, label, icon and
            // gesture.
            return new DataTemplate(() =>
            {
                // Both columns size to their content, and the fixed 28-unit row keeps every chip
                // the same height.
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 5, 5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 28 }
                    }
                };

                var background = new BoxView { CornerRadius = 12 };
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                // The background spans both columns so one rounded pill covers the text and the
                // icon; it is added first so it draws beneath them.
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
                grid.Children.Add(valueLabel);

                var closeImage = new Image
                {
                    Source = "ic_closeWhite.png",
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14,
                    HeightRequest = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(closeImage, 1);
                TouchEffect.SetPressedOpacity(closeImage, 0.2);

                var tap = new TapGestureRecognizer();
                // The "." path passes the whole bound item, so the command knows which filter to
                // remove.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The chip's own binding context is the filter item, so the command is found on
                // the nearest ancestor whose context is the view model.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "RemoveFromFilter",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CCatalogueManagerViewModel))));
                closeImage.GestureRecognizers.Add(tap);
                grid.Children.Add(closeImage);

                return grid;
            });
        }
    }
}

/// <summary>
/// Класс, отвечающий информацию о чертежах ТСМ
/// </summary>
using GEOS.Models;
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace GEOS.Views.TSM.QRModule.TabsContent {
    public partial class DrawingInfo : ContentView {
        /// <summary>
        /// Builds the template for one filter balloon, a rounded pill with a label and a close
        /// icon; the lambda runs once per item, so each item gets its own grid.
        /// </summary>
        private static DataTemplate CreateFilterBallonTemplate() {
            return new DataTemplate(() => {
                // One fixed 28-unit row and two auto-width columns, label then icon; the right
                // margin of 5 spaces neighbouring balloons apart.
                var grid = new Grid {
                    Margin = new Thickness(0, 0, 5, 0),
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(28) }
                    }
                };

                var background = new BoxView {
                    CornerRadius = new CornerRadius(12)
                };
                // A dynamic resource, so the pill follows the "Primary" colour if the resource
                // changes at runtime.
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                // Spanning both columns puts the pill behind the label and the icon alike; it is
                // added first so it draws beneath them.
                Grid.SetColumnSpan(background, 2);
                grid.Children.Add(background);

                var label = new Label {
                    TextColor = Color.White,
                    Margin = new Thickness(12.5, 0, 2.5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path is resolved against the item's binding context, a FilterBallon.
                label.SetBinding(Label.TextProperty, nameof(FilterBallon.ValueToDisplay));
                grid.Children.Add(label);

                var close = new Image {
                    Source = ImageSource.FromFile("ic_closeWhite.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14,
                    HeightRequest = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(close, 1);
                TouchEffect.SetPressedOpacity(close, 0.2);

                var tap = new TapGestureRecognizer();
                // Binding to "." passes the whole item as the parameter, so the command knows
                // which filter to remove.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The command is taken from the nearest ancestor whose binding context is a
                // ModuleTSM_DrawerViewModel, not from the item.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveFromFilter",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ModuleTSM_DrawerViewModel))));
                close.GestureRecognizers.Add(tap);
                grid.Children.Add(close);

                return grid;
            });
        }
    }
}

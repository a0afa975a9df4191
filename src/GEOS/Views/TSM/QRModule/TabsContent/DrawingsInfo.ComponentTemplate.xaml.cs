/*
 * Builds the row template for components in the DrawingInfo view. Each row shows a bold name, a
 * dimensions line, a material line, a round quantity badge and a thin separator. All text binds to
 * the row's item through Name, LinkToOpenWith, DimensionsToDisplay, MaterialTranslated and
 * Quantity. Tapping the name passes the item to ComponentTapped on an enclosing
 * ModuleTSM_DrawerViewModel.
 */
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class DrawingInfo : ContentView
    {
        /// <summary>
        /// The factory lambda runs for every row the list creates, so each row gets its own
        /// controls and its own tap recognizer.
        /// </summary>
        private DataTemplate CreateComponentTemplate()
        {
            return new DataTemplate(() =>
            {
                // Column 0 stretches for text and column 1 sizes to the badge. The rows are the
                // title (auto height), two 24-unit detail lines and a 1-unit separator.
                var grid = new Grid
                {
                    Padding = new Thickness(4),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(1) }
                    }
                };

                // The resource lookup is unboxed, so fontBoxes must be stored as a double; an int
                // resource would fail this cast.
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)FindStaticResource("fontBoxes")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextDecorationsProperty, "LinkToOpenWith");

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The "." path sends the whole bound item as the parameter, not just its name.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The row's own binding context is the item, so the command is looked up on the
                // nearest ancestor context of the drawer view model type; without one above the
                // template, tapping has no command to run.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ComponentTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ModuleTSM_DrawerViewModel))));
                nameLabel.GestureRecognizers.Add(tap);
                // Row 0 and column 0 are the defaults, so the name label needs no explicit
                // placement.
                grid.Children.Add(nameLabel);

                var dimensionsStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(dimensionsStack, 1);
                dimensionsStack.Children.Add(new Image
                {
                    Source = ImageSource.FromFile("ic_boxDimensions.png"),
                    WidthRequest = 22,
                    HeightRequest = 22
                });
                var dimensionsLabel = new Label();
                dimensionsLabel.SetBinding(Label.TextProperty, "DimensionsToDisplay");
                dimensionsStack.Children.Add(dimensionsLabel);
                grid.Children.Add(dimensionsStack);

                var materialStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(materialStack, 2);
                materialStack.Children.Add(new Image
                {
                    Source = ImageSource.FromFile("ic_material.png"),
                    WidthRequest = 22,
                    HeightRequest = 22
                });
                var materialLabel = new Label();
                materialLabel.SetBinding(Label.TextProperty, "MaterialTranslated");
                materialStack.Children.Add(materialLabel);
                grid.Children.Add(materialStack);

                // A 25-by-25 box with corner radius 12.5, half its side, draws as a circle. It
                // spans the title and dimensions rows in column 1.
                var quantityGrid = new Grid
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(quantityGrid, 1);
                Grid.SetRowSpan(quantityGrid, 2);
                // The circle is added before the label so the label draws on top of it.
                quantityGrid.Children.Add(new BoxView
                {
                    BackgroundColor = (Color)FindStaticResource("Primary"),
                    CornerRadius = new CornerRadius(12.5)
                });
                var quantityLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                quantityGrid.Children.Add(quantityLabel);
                grid.Children.Add(quantityGrid);

                // Spanning both columns in the 1-unit row makes a full-width line under each row.
                var separator = new BoxView { BackgroundColor = Color.LightGray };
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 2);
                grid.Children.Add(separator);

                return grid;
            });
        }
    }
}

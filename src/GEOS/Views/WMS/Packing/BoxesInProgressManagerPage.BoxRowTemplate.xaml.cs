/*
 * Defines how each row of Boxes_ListView is drawn: an eight-column grid whose labels and frames
 * are bound by property name to the row's item. The template is assigned synchronously, and the
 * returned task is already completed, so callers can await it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        #region METODI

        private Task CreateBoxes_ListView()
        {
            // The factory runs once per row it creates, so each row gets its own grid and
            // controls, bound to that row's item.
            this.Boxes_ListView.ItemTemplate = new DataTemplate(() =>
            {
                Grid _Grid = new Grid { ColumnSpacing = 4, Padding = new Thickness(4) };
                // Auto columns take their content's width, and the five star columns split what
                // remains 1:2:3:1:1. For example, 800 units left gives 100, 200, 300, 100 and 100.
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                _Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Id
                Label _IdLabel = new Label { IsVisible = false };
                _IdLabel.SetBinding(Label.TextProperty, "Id");
                // The Id label, the width label and the quantity label all sit in cell (0,0).
                // IsVisible false means the Id label takes no space there.
                _Grid.Children.Add(_IdLabel, 0, 0);

                // Qty.
                Label _QtyWidthLabel = new Label { Opacity = 0, HorizontalTextAlignment = TextAlignment.Center };
                _QtyWidthLabel.SetBinding(Label.TextProperty, "ItemsQty_ColumnWidht");
                // Opacity 0 keeps this label in layout while hiding it, so the text bound from
                // ItemsQty_ColumnWidht sets the width of the Auto column 0. This keeps the
                // quantity column the same width from row to row.
                _Grid.Children.Add(_QtyWidthLabel, 0, 0);

                Label _QtyLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _QtyLabel.SetBinding(Label.TextProperty, "ItemsQty");
                _Grid.Children.Add(_QtyLabel, 0, 0);

                // Status
                Label _StatusLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White };
                _StatusLabel.SetBinding(Label.TextProperty, "StatusString");
                Frame _StatusFrame = new Frame { Padding = new Thickness(4), CornerRadius = 8, HasShadow = false, Content = _StatusLabel };
                _StatusFrame.SetBinding(VisualElement.BackgroundColorProperty, "StatusBackgroundColor");
                // Binding the border to the same color as the background makes the frame's outline
                // blend into its fill.
                _StatusFrame.SetBinding(Frame.BorderColorProperty, "StatusBackgroundColor");
                _Grid.Children.Add(_StatusFrame, 1, 0);

                // Stackable
                Label _StackableLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White };
                _StackableLabel.SetBinding(Label.TextProperty, "BoxIconStatus");
                Frame _StackableFrame = new Frame { Padding = new Thickness(4), CornerRadius = 8, HasShadow = false, Content = _StackableLabel };
                // Only the background is bound here; the border color keeps the Frame default.
                _StackableFrame.SetBinding(VisualElement.BackgroundColorProperty, "BoxIsStackableColor");
                // Column 2 is Auto-width, so this frame sizes to its label's text.
                _Grid.Children.Add(_StackableFrame, 2, 0);

                // Numero
                Label _NumberLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _NumberLabel.SetBinding(Label.TextProperty, "Number");
                _Grid.Children.Add(_NumberLabel, 3, 0);

                // Bandiera
                Label _FlagLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _FlagLabel.SetBinding(Label.TextProperty, "CustomerCountry_Flag");
                // Column 4 is Auto-width and sizes to the flag text.
                _Grid.Children.Add(_FlagLabel, 4, 0);

                // Plant Dín Code
                Label _PlantLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _PlantLabel.SetBinding(Label.TextProperty, "CustomerPlant");
                _Grid.Children.Add(_PlantLabel, 5, 0);

                // Dimensions.
                Label _DimensionsLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _DimensionsLabel.SetBinding(Label.TextProperty, "Dimensions_LxWxH");
                _Grid.Children.Add(_DimensionsLabel, 6, 0);

                // Weight.
                Label _WeightLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                _WeightLabel.SetBinding(Label.TextProperty, "Weight");
                _Grid.Children.Add(_WeightLabel, 7, 0);

                return _Grid;
            });

            // All the work above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        #endregion
    }
}

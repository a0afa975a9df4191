/*
 * Builds the data template for a filter balloon: a rounded pill in the Primary colour that shows
 * the item's ValueToDisplay, with a close icon. Tapping the icon passes the bound item to
 * RemoveFromFilter on the page view model. Each run of the factory creates a new grid and new
 * controls for one item.
 */
using GEOS.Models;
using GEOS.ViewModels.WMS.Packing;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace GEOS.Views.WMS.Packing
{
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        #region FilterBallonTemplate

        private DataTemplate CreateFilterBallonTemplate()
        {
            return new DataTemplate(() =>
            {
	            // Two auto-width columns let the pill widen to fit the label text plus the icon,
	            // and the one row is fixed at 28 units.
	            var grid = new Grid()
	            {
		            Margin = new Thickness(0, 0, 5, 5),
		            ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto"),
		            RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("28")
	            };

			    var boxView = new BoxView()
			    {
				    BackgroundColor = (Color)Application.Current.Resources["Primary"],
				    CornerRadius = new CornerRadius(12)
			    };
			    // Spanning both columns puts the rounded background behind the label and the icon,
			    // and adding it first draws it beneath them.
			    Grid.SetColumnSpan(boxView, 2);

			    grid.Children.Add(boxView);

			    var label = new Label()
			    {
				    TextColor = Color.White,
				    Margin = new Thickness(12.5, 0, 2.5, 0),
				    HorizontalTextAlignment = TextAlignment.Center,
				    VerticalTextAlignment = TextAlignment.Center,
			    };
			    label.SetBinding(Label.TextProperty, new Binding(nameof(FilterBallon.ValueToDisplay)));

			    grid.Children.Add(label);

			    var closeTapGestureRecognizer = new TapGestureRecognizer();

			    // "." binds the item itself, so the command gets the whole balloon rather than its
			    // text.
			    closeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			    // The item's own binding context is the balloon, so the command is found on the
			    // nearest ancestor whose context is the view model.
			    closeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveFromFilter", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BoxesInProgressManagerVM))));

                var closeImage = new Image()
                {
                    Source = ImageSource.FromFile("ic_closeWhite.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14,
                    HeightRequest = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(closeImage, 1);
                // The icon drops to 0.2 opacity while pressed.
                closeImage.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

			    closeImage.GestureRecognizers.Add(closeTapGestureRecognizer);
			    grid.Children.Add(closeImage);

                return grid;
            });
        }
        #endregion
    }
}

/*
 * Builds in code the layout for one drawing part entry, showing its image, underlined reference,
 * translated category name, a round quantity badge and a bottom divider line. Every binding is
 * resolved against the entry's own binding context, except the reference tap command, which is
 * taken from an ancestor view model. Font size and badge color come from FindStaticResource, which
 * looks in this view's resources before the application's.
 */
using FFImageLoading.Forms;
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class DrawingInfo : ContentView
    {
        /// <summary>
        /// The grid has four rows: a fixed 125-unit image row, an auto-height reference row, a star
        /// category row taking the remaining height, and a 1-unit divider row. The auto-width
        /// second column exists only for the quantity badge, so the image and divider span both
        /// columns.
        /// </summary>
        private View LoadDrawingPartTemplate()
        {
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
                    new RowDefinition { Height = new GridLength(125) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(1) }
                }
            };

            var image = new CachedImage
            {
                LoadingPlaceholder = ImageSource.FromFile("empty.jpg"),
                Aspect = Aspect.AspectFit
            };
            // The loading placeholder covers the time while an image loads, and TargetNullValue
            // shows the same file when ImageSource is null.
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource") { TargetNullValue = "empty.jpg" });
            Grid.SetColumnSpan(image, 2);
            grid.Children.Add(image);

            var referenceLabel = new Label
            {
                TextDecorations = TextDecorations.Underline,
                FontAttributes = FontAttributes.Bold
            };
            referenceLabel.SetBinding(Label.TextProperty, new Binding("Reference"));
            Grid.SetRow(referenceLabel, 1);
            // The cast to double fails if the fontBoxes resource holds another type.
            referenceLabel.FontSize = (double)FindStaticResource("fontBoxes");

            var referenceTap = new TapGestureRecognizer();
            referenceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Reference"));
            // The part itself has no tap command, so the binding walks up to the nearest ancestor
            // whose BindingContext is a ModuleTSM_DrawerViewModel and passes the tapped reference
            // as the parameter.
            referenceTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "ArticleReferenceTapped",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ModuleTSM_DrawerViewModel))));
            referenceLabel.GestureRecognizers.Add(referenceTap);
            grid.Children.Add(referenceLabel);

            var categoryLabel = new Label();
            categoryLabel.SetBinding(Label.TextProperty, new Binding("Category.NameTranslated"));
            Grid.SetRow(categoryLabel, 2);
            grid.Children.Add(categoryLabel);

            // The corner radius of 12.5 is half of the 25-unit size, so the background is drawn as
            // a circle.
            var quantityBadge = new Grid
            {
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(quantityBadge, 1);
            Grid.SetRow(quantityBadge, 1);
            // Spanning rows 1 and 2 places the badge vertically centered beside both the reference
            // and the category.
            Grid.SetRowSpan(quantityBadge, 2);

            var badgeBackground = new BoxView
            {
                BackgroundColor = (Color)FindStaticResource("Primary"),
                CornerRadius = new CornerRadius(12.5)
            };
            quantityBadge.Children.Add(badgeBackground);

            var quantityLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
            quantityBadge.Children.Add(quantityLabel);
            grid.Children.Add(quantityBadge);

            var divider = new BoxView { BackgroundColor = Color.LightGray };
            Grid.SetRow(divider, 3);
            Grid.SetColumnSpan(divider, 2);
            grid.Children.Add(divider);

            return grid;
        }

        /// <summary>
        /// A key defined in this view's Resources overrides the application-wide one; otherwise the
        /// lookup goes to Application.Current.Resources, which requires a running application.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}

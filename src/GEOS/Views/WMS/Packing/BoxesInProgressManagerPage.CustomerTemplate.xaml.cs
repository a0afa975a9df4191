/*
 * Builds the row template for a customer list: each item becomes a two-column grid with an icon on
 * the left and a text label filling the rest, both bound by property name to the item's data.
 */
using GEOS.ViewModels;
using GEOS.ViewModels.WMS.Packing;
using Xamarin.Forms;

namespace GEOS.Views.WMS.Packing
{
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        #region Templates
        private DataTemplate CreateCustomerItemTemplate()
        {
            // The factory runs once for each item the template creates, so every row gets its own
            // grid and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5, 2, 2, 2)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                // The fixed 30-unit row and first column hold the 27.5-unit image with a small
                // margin, while the star column gives the label the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 27.5,
                    WidthRequest = 27.5
                };
                // The binding path is resolved at runtime against the item's binding context, so a
                // renamed property is not caught at compile time.
                image.SetBinding(Image.SourceProperty, "ImagePath");
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                label.SetBinding(Label.TextProperty, "Namel18N");
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
        #endregion
    }
}

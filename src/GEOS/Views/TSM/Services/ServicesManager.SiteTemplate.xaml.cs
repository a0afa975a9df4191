/*
 * Builds the item template for a site list, where each row is a grid with a small rounded colour
 * box on the left and a name label filling the remaining width, both bound to the row's item.
 */
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.TSM.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GEOS.Views.TSM.Services
{
    public partial class ServicesManager : ContentPage
    {
        private static DataTemplate CreateSiteItemTemplate()
        {
            // The factory runs once per row created, so each row gets its own grid, box and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(4, 2, 4, 2)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                // The fixed 30-unit column leaves room to centre the 25-unit box; the star column
                // gives the label the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var colorBox = new BoxView
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    CornerRadius = new CornerRadius(7.5)
                };
                colorBox.SetBinding(VisualElement.BackgroundColorProperty, "ImagePath");
                grid.Children.Add(colorBox);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Namel18N");
                // Without this the label would stay in column 0 and overlap the box.
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                return grid;
            });
        }
    }
}

/*
 * Builds a list-row template for enumerated items: each row is a 36-high grid with an image in a
 * fixed 40-wide first column and a label filling the rest, both bound to properties of the row's
 * data item.
 */
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_ReportsManager : ContentPage
    {
        private static DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory runs once per row, so each row gets its own grid, image and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 36 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 40 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // At 33 units the image fits inside the 40-wide column and 36-high row, and it
                // stays in column 0.
                var image = new Image
                {
                    WidthRequest = 33,
                    HeightRequest = 33,
                    VerticalOptions = LayoutOptions.Center
                };
                // nameof keeps the binding path in step if the EnumeratedItem property is renamed.
                image.SetBinding(Image.SourceProperty, nameof(EnumeratedItem.ImagePath));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Without this the label would sit in column 0 on top of the image.
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}

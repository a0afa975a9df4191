/*
 * Builds the per-row template for a country list on the expense edit page. Each row is a
 * 33-unit-high grid with the bound country image on the left and the bound name filling the rest.
 */
using GEOS.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class EditExpense : ContentPage
    {
        private DataTemplate CreateCountryItemTemplate()
        {
            // The factory runs for each row, so every row gets its own grid, image and label,
            // bound to that row's Countri item.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                // The 30-wide centred image leaves 10 units on each side of this 50-unit column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 30d
                };
                image.SetBinding(Image.SourceProperty, nameof(Countri.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                // The casts require these resources to hold a Color and a double, or the cast
                // throws when a row is built.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                label.SetBinding(Label.TextProperty, nameof(Countri.Name));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}

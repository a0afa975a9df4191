/*
 * Builds the item template for a country list, where each item is a two-column grid with a flag
 * image bound to the item's Image and a label bound to its Name. The label's colour and font size
 * come from FindResource, which checks the page's resources first and then the application's.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class AddExpense : ContentPage
    {
        private DataTemplate CreateCountryItemTemplate()
        {
            // The factory runs once for each rendered item, so every item gets its own grid, image
            // and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The row is a fixed 33 units high, and the 50-wide first column leaves room
                // around the 30-wide centred flag.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var flag = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                flag.SetBinding(Image.SourceProperty, nameof(Countri.Image));
                Grid.SetColumn(flag, 0);
                grid.Children.Add(flag);

                // If neither dictionary holds the key, FindResource returns null and these casts
                // throw.
                var name = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("TextBoxsColor"),
                    FontSize = (double)FindResource("dropDownItemFontSize")
                };
                name.SetBinding(Label.TextProperty, nameof(Countri.Name));
                Grid.SetColumn(name, 1);
                grid.Children.Add(name);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // This assignment is needed because the out variable is unassigned when Resources is
            // null. It also means the method returns null when Application.Current or its
            // resources are missing.
            value = null;
            Application.Current?.Resources?.TryGetValue(key, out value);
            return value;
        }
    }
}

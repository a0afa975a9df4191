using GEOS.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExpense : ContentPage
    {
        private DataTemplate CreateCountryItemTemplate()
        {
            // The factory runs once for each row, so every row gets its own grid, image and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                // The star column takes the width left after the 50-unit flag column. This gives
                // the tail truncation a fixed limit to cut long names at.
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

        /// <summary>
        /// Looks the key up in this page's own resources first, then in the application's, so a
        /// page-level value overrides the shared one. A key in neither place makes the application
        /// lookup throw rather than return null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}

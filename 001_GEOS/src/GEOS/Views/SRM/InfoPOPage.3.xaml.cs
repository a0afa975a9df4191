using Xamarin.Forms;
using GEOS.Models;

namespace GEOS.Views.SRM
{
    public partial class InfoPOPage : ContentPage
    {
        private DataTemplate CreateCurrencyItemTemplate()
        {
            // The factory runs once per realized row, so each item gets its own grid, image and
            // label, and both resource lookups repeat per row.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                // Fixed 50-unit icon column leaves room for the 30-unit image; the code takes the
                // rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Image image = new Image
                {
                    WidthRequest = 30d,
                    HeightRequest = 30d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                Label label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                // Each cast throws if the key is found in neither dictionary, because FindResource
                // then returns null, or if the stored value is of another type.
                label.FontSize = (double)FindResource("dropDownItemFontSize");
                label.TextColor = (Color)FindResource("TextBoxsColor");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// The page's own resources win over the application's for the same key, and null means
        /// neither holds it.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}

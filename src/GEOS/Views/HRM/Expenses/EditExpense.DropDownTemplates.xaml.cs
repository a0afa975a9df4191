/*
 * Builds the two row templates that the expense edit page's drop-downs use, in code: one shows an
 * enumerated item's localized name, the other a currency's image beside its code. Both take their
 * text colour and font size from FindStaticResource, which looks in the page's resources and then
 * the application's.
 */
using GEOS.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class EditExpense : ContentPage
    {
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory lambda runs once for each row the drop-down creates, so every row gets
            // its own Grid and Label, and the row's item becomes their binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

                // Both keys must resolve, because FindStaticResource returns null for a missing
                // key and casting null to Color or double throws.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                // nameof keeps the binding path matched to the EnumeratedItem property if that
                // property is renamed.
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                grid.Children.Add(label);

                return grid;
            });
        }

        private DataTemplate CreateCurrencyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                // The fixed 50-unit first column centres the 30x30 image, and the star column
                // gives the code label the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 30d,
                    HeightRequest = 30d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            // The page dictionary is checked first, so a page entry overrides an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

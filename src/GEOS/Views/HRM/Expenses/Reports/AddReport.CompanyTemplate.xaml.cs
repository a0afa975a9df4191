/*
 * Builds the item template for a company drop-down, where each row shows a flag image bound to the
 * item's CountryISO2 and its Abbreviation in a label. Text color and font size are looked up first
 * in the page's own resources, then in the application's.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class AddReport : ContentPage
    {
        private DataTemplate CreateCompanyItemTemplate()
        {
            // The lambda runs for each templated item, so every row gets its own grid whose
            // bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                // A fixed 50-unit column leaves room around the 35-unit flag, and the star column
                // takes the remaining width for the abbreviation.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var flag = new Image
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(flag, 0);
                flag.SetBinding(Image.SourceProperty, nameof(CompaniesItem.CountryISO2));
                grid.Children.Add(flag);

                // The casts below fail if a resource exists under another type, for example a
                // color stored as a string.
                var abbreviation = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = (Color)GetStaticResource("TextBoxsColor"),
                    FontSize = (double)GetStaticResource("dropDownItemFontSize")
                };
                Grid.SetColumn(abbreviation, 1);
                abbreviation.SetBinding(Label.TextProperty, nameof(CompaniesItem.Abbreviation));
                grid.Children.Add(abbreviation);

                return grid;
            });
        }

        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // Reached when the page has no such key, and the application dictionary's indexer
            // throws if the key is missing there too.
            return Application.Current.Resources[key];
        }
    }
}

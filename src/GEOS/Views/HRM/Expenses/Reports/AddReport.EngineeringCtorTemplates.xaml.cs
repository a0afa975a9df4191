/*
 * Builds the expense report page from its XAML and sets an EngineeringViewModel, which receives
 * the page itself, as its binding context. Two static factories return code-built DataTemplates
 * for dropdown rows. The first centers an EnumeratedItem's Namel18N text in a 35-unit row. The
 * second puts a CurrencyItem's image beside its code in a 40-unit row. Both labels take their text
 * color and font size from dynamic resources.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddReport : ContentPage
    {
        public AddReport()
        {
            InitializeComponent();
            this.BindingContext = new EngineeringViewModel(this);
        }

        private static DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory lambda runs for each row that is created, so every item gets its own
            // Grid and Label, and the bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = 35 });

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // A dynamic resource link rather than a fixed value, so the color and size follow
                // these keys if the resources are replaced at runtime.
                label.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                label.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                grid.Children.Add(label);

                return grid;
            });
        }

        private static DataTemplate CreateCurrencyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                // The fixed 50-unit column holds the 35x35 image with 15 units to spare, and the
                // star column gives the code all the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                grid.Children.Add(image);

                // With HorizontalOptions Start the label sizes to its text at the left of the star
                // column, so centered text alignment only applies within that width.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                label.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                Grid.SetColumn(label, 1);
                label.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}

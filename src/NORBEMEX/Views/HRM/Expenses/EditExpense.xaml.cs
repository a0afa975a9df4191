/*
 * Code-behind for an expense editing page. The constructor loads the compiled XAML, and a helper
 * builds the row template for drop-down items. Each row shows an icon bound to ImagePath beside a
 * label bound to Namel18N. The label's font size and color come from FindResource, which checks
 * the page's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExpense : ContentPage
    {
        public EditExpense()
        {
            // InitializeComponent fills the page's XAML-defined Resources, which FindResource
            // consults first.
            this.InitializeComponent();
        }

        private DataTemplate CreateDropDownItemTemplate()
        {
            // The factory runs once per item, so each row gets its own grid, image and label,
            // bound to that item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                // The fixed 50-unit column holds the centered 23.5-unit icon, and the star column
                // gives the label the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 23.5,
                    HeightRequest = 23.5,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "ImagePath");
                grid.Children.Add(image);

                // The casts throw if a found resource holds a value of another type.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)this.FindResource("dropDownItemFontSize"),
                    TextColor = (Color)this.FindResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Namel18N");
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            // The application-level indexer throws if the key is missing there as well.
            return Application.Current.Resources[key];
        }
    }
}

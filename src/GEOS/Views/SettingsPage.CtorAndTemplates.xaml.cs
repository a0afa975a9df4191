/*
 * Builds the settings page, binds it to a view model and passes each appearance on to that view
 * model. It also builds the language list's row template in code, reading colours and font sizes
 * from the page's resources first and then from the application's. Each nested row-template holder
 * keeps a reference to the page and builds its rows through it.
 */
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and kept as the binding context, so OnAppearing always
        /// reaches this same instance.
        /// </summary>
        SettingsPageViewModel _vm;

        public SettingsPage()
        {
            InitializeComponent();
            // The page built in code binds to this view model, as the other flyout pages do.
            BindingContext = _vm = new SettingsPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base handler; _vm is never null here because the constructor sets it.
            _vm.OnAppearing();
        }

        private DataTemplate CreateLanguageItemTemplate()
        {
            // The factory runs once for each row that gets built, so every row gets its own grid,
            // image and label, and resources are looked up at that moment.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // One 35-unit row; the fixed 50-unit column centres the 30x30 flag with 10 units
                // to spare on each side, and the star column takes the remaining width for the
                // name.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (double)FindResource("dropDownItemFontSize"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// A key found in the page's resources wins over the same key in the application's.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        #region Row templates of the combo boxes

        /// <summary>
        /// Rows of the language list: flag and name.
        /// </summary>
        private sealed class LanguageItemTemplate
        {
            internal object[] parentValues;
            internal SettingsPage root;

            /// <summary>
            /// Every call builds a new visual tree from the page's language template.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateLanguageItemTemplate().CreateContent();
        }

        /// <summary>
        /// The chosen currency in the closed combo box: picture and code.
        /// </summary>
        private sealed class CurrencySelectedItemTemplate
        {
            internal object[] parentValues;
            internal SettingsPage root;

            internal object LoadDataTemplate() => root.CreateCurrencyItemTemplate().CreateContent();
        }

        /// <summary>
        /// Rows of the open currency list: picture, code over name, and symbol.
        /// </summary>
        private sealed class CurrencyItemTemplate
        {
            internal object[] parentValues;
            internal SettingsPage root;

            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        #endregion
    }
}

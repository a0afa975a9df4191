/*
 * Builds list item templates that show a small image beside a text line, each bound to item
 * properties named by path, and reads numeric sizes from resources. Each template's factory builds
 * a fresh Grid for every item it renders.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ZXing.Mobile;
using DevExpress.XamarinForms.Navigation;
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.TSM.Services;

namespace GEOS.Views.TSM.Services
{
    public partial class ServicesManager : ContentPage
    {
        private DataTemplate CreateCompanyItemTemplate()
        {
            // The CountryISO2 value feeds the image source, and Plant feeds the label.
            return new DataTemplate(() => CreateImageTextItem("CountryISO2", "Plant"));
        }

        private DataTemplate CreateImageItemTemplate()
        {
            return new DataTemplate(() => CreateImageTextItem("ImagePath", "Namel18N"));
        }

        /// <summary>
        /// One row 30 units high, a fixed 30-unit image column and a star column that gives the
        /// label all remaining width. The 27.5 image sits inside its 30-unit cell.
        /// </summary>
        private static Grid CreateImageTextItem(string imagePath, string textPath)
        {
            var grid = new Grid
            {
                Padding = new Thickness(4, 2, 4, 2),
                RowDefinitions = { new RowDefinition { Height = new GridLength(30) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 27.5,
                WidthRequest = 27.5
            };
            image.SetBinding(Image.SourceProperty, imagePath);
            grid.Children.Add(image);

            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, textPath);
            // The image is never given a column, so it stays in column 0.
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);

            return grid;
        }

        private double GetResourceDouble(string key)
        {
            // Page resources win over application resources. A key missing from both, or a stored
            // value that is not a boxed double (such as an int), throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (double)value;

            return (double)Application.Current.Resources[key];
        }
    }
}

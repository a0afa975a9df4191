/*
 * Builds in code the row template that shows an item's name beside a check box, with sizes and
 * colours taken from resources. The template's factory runs for each cell, so every row gets its
 * own label and check box, bound to that row's Name and IsChecked properties.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using GEOS.Models;
using Newtonsoft.Json;
using System.Net.Http;
using GEOS.Services;

using DevExpress.XamarinForms.DataGrid;
using GEOS.ViewModels.HRM.Expenses;

namespace GEOS.Views.HRM.Expenses
{
    public partial class SearchExpensesPage : ContentPage
    {
        #region | Templates |
        private DataTemplate CreateItemToCheckTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = (double)FindResource("fontBoxes"),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindResource("TextBoxsColor")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ItemToCheck.Name));

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ItemToCheck.IsChecked));

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10)
                };
                // Adding the label first keeps it on the left, while the check box's EndAndExpand
                // pushes it to the row's right edge.
                layout.Children.Add(nameLabel);
                layout.Children.Add(checkBox);

                return new ViewCell { View = layout };
            });
        }

        private object FindResource(string key)
        {
            // A key on the page's own dictionary wins over the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
        #endregion | Templates |
    }
}

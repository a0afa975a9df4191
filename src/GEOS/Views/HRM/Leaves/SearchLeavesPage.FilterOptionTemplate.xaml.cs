/*
 * Builds the row template for a checkable filter list, where each row shows a bold name label and
 * a check box. Font size and text colour come from FindStaticResource, which looks in the page's
 * own resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels;
using GEOS.Views.Popup;
using Rg.Plugins.Popup.Extensions;
using GEOS.Utileries.WebServices;
using GEOS.Popups;
using GEOS.ViewModels.HRM.Leaves;

namespace GEOS.Views.HRM.Leaves
{
    public partial class SearchLeavesPage : ContentPage
    {
        private DataTemplate CreateItemToCheckTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // label and check box. The bound item must expose Name and IsChecked.
            return new DataTemplate(() =>
            {
                Label nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = (double)FindStaticResource("fontBoxes"),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindStaticResource("TextBoxsColor")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                CheckBox checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10),
                        Children = { nameLabel, checkBox }
                    }
                };
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out object value))
                return value;
            // Page resources win over an application resource with the same key; a key found in
            // neither makes this indexer throw.
            return Application.Current.Resources[key];
        }
    }
}

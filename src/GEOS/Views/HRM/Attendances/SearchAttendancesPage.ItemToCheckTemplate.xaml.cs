/*
 * Builds the row template for a list of checkable items, each row showing the item's name in bold
 * beside a checkbox, both bound to the row's binding context. Font size and text colour come from
 * resources looked up first on the page, then on the application.
 */
using System.Collections.Generic;
using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.ViewModels.HRM.Attendances;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    public partial class SearchAttendancesPage : ContentPage
    {
        private DataTemplate CreateItemToCheckTemplate()
        {
            // The factory runs for every cell created, so each row gets its own label and
            // checkbox.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ItemToCheck.Name));
                // A missing key throws KeyNotFoundException, and a value of another type fails the
                // cast.
                nameLabel.FontSize = (double)FindStaticResource("fontBoxes");
                nameLabel.TextColor = (Color)FindStaticResource("TextBoxsColor");

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ItemToCheck.IsChecked));

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Children = { nameLabel, checkBox }
                };

                return new ViewCell { View = layout };
            });
        }

        private object FindStaticResource(string key)
        {
            // A key found on the page wins over the same key in the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

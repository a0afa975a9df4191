/*
 * Builds the row template for a list of checkable items: each row shows an item's name in bold
 * next to a checkbox, both bound to that row's item. The label's font size and colour come from
 * resources, looked up on the page first and then on the application.
 */
using System.Collections.Generic;
using GEOS.Models;
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    public partial class SearchLeavesPage : ContentPage
    {
        private DataTemplate CreateItemToCheckTemplate()
        {
            // The factory runs for each row the list creates, so every row gets its own layout,
            // label and checkbox.
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10d)
                };

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = (double)FindStaticResource("fontBoxes"),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindStaticResource("TextBoxsColor")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ItemToCheck.Name));
                itemLayout.Children.Add(nameLabel);

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Ticking the box writes back to the item's IsChecked, since this property binds
                // two-way by default.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ItemToCheck.IsChecked));
                itemLayout.Children.Add(checkBox);

                return new ViewCell { View = itemLayout };
            });
        }

        /// <summary>
        /// A key defined on both the page and the application returns the page's value; a key
        /// defined on neither throws, and inside the template that happens as each row is built.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

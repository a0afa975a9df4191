/*
 * Builds a page whose constructor only loads its XAML, plus a helper producing a list-cell
 * template that shows an item's bold name beside a checkbox bound to its checked state. Font size
 * and text colour come from a lookup that searches page resources before application resources.
 */
using System.Collections.Generic;
using NORBEMEX.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAttendancesPage : ContentPage
    {
        public SearchAttendancesPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateItemToCheckTemplate()
        {
            // The factory runs for each cell created, so every row gets its own label and checkbox
            // bound to its own item.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10)
                };

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ItemToCheck.Name));
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                // The cast throws if the resource is not a double; a missing key throws
                // KeyNotFoundException from the lookup instead.
                nameLabel.FontSize = (double)FindStaticResource("fontBoxes");
                nameLabel.FontAttributes = FontAttributes.Bold;
                nameLabel.TextColor = (Color)FindStaticResource("TextBoxsColor");
                layout.Children.Add(nameLabel);

                var checkBox = new CheckBox();
                // IsChecked binds two-way by default, so ticking the box writes back to the item.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ItemToCheck.IsChecked));
                checkBox.HorizontalOptions = LayoutOptions.EndAndExpand;
                layout.Children.Add(checkBox);

                cell.View = layout;
                return cell;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

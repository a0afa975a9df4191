/*
 * Builds in code the item templates for the leave type and shift drop-down lists, each a
 * fixed-height grid with a label bound to the item's name. Both templates style their labels
 * through FindStaticResource, which looks in the page's resources before the application's.
 */
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.ViewModels.HRM.Leaves;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    public partial class EditLeave : ContentPage
    {
        private DataTemplate CreateLeaveTypeItemTemplate()
        {
            // The factory runs once for each displayed item, so the resource lookups inside it
            // also run per item, and a missing key throws when an item is rendered rather than
            // when the template is built.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = 33 });
                // A fixed 50-unit column centres the 30-unit image, and the star column gives the
                // label the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(VisualElement.BackgroundColorProperty, nameof(EnumeratedItem.ImagePath));
                image.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(5));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private DataTemplate CreateShiftItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Only one row is defined, so the single label fills the whole 35-unit grid and is
                // centred both ways.
                grid.RowDefinitions.Add(new RowDefinition { Height = 35 });

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    FontSize = (double)FindStaticResource("dropDownItemFontSize")
                };
                label.SetBinding(Label.TextProperty, nameof(ShiftClass.Name));
                grid.Children.Add(label);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            // The page is checked first, so a key defined on the page overrides the same key in
            // the application.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Throwing here names the missing key, instead of letting a null reach the callers'
            // casts to Color or double.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

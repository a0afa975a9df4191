/*
 * Builds, in code, the item templates for this page's drop-down lists: one for shifts shows a
 * centred name, and one for enumerated items shows a rounded 30×30 image beside a localized name.
 * Both look up their text colour and font size through FindStaticResource, which checks the page's
 * own resources first and then the application's.
 */
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.ViewModels.HRM.Attendances;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances;

public partial class AddAttendance : ContentPage
{
    private DataTemplate CreateShiftTemplate()
    {
        // The factory lambda runs once for each item shown, so every item gets its own Grid and
        // Label, and the bindings resolve against that item.
        return new DataTemplate(() =>
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = 35 });

            Label label = new Label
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

    private DataTemplate CreateEnumeratedItemTemplate()
    {
        return new DataTemplate(() =>
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = 33 });
            // Column 0 is 50 wide to hold the 30-wide image centred; column 1 takes the rest.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image image = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(image, 0);
            image.SetBinding(VisualElement.BackgroundColorProperty, nameof(EnumeratedItem.ImagePath));
            image.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(5));
            grid.Children.Add(image);

            Label label = new Label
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

    private object FindStaticResource(string key)
    {
        // A key found in the page's resources overrides the application-level one.
        if (Resources != null && Resources.TryGetValue(key, out object value))
        {
            return value;
        }
        // The ResourceDictionary indexer throws KeyNotFoundException when the key is absent here
        // too.
        return Application.Current.Resources[key];
    }
}

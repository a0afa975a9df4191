/*
 * Builds in code the row template for a supplier list: each row is a one-row grid holding a flag
 * image bound to the item's Country.ISO2 and a name label bound to RegisteredName. Label styling
 * comes from GetStaticResource, which runs inside the template factory, so keys resolve each time
 * a row is built and a missing key throws at that point.
 */
using DevExpress.XamarinForms.Grid;
using FFImageLoading.Forms.Args;
using GEOS.Services;
using GEOS.ViewModels.SRM;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPOPage : ContentPage
    {
        private DataTemplate CreateSupplierItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Xamarin.Forms.Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                // The fixed 50-unit first column holds the 30-unit flag, and the star column gives
                // the name all remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var flag = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Xamarin.Forms.Grid.SetColumn(flag, 0);
                flag.SetBinding(Image.SourceProperty, "Country.ISO2");
                grid.Children.Add(flag);

                var name = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                name.SetBinding(Label.TextProperty, "RegisteredName");
                name.TextColor = (Color)GetStaticResource("TextBoxsColor");
                name.HorizontalTextAlignment = TextAlignment.Center;
                // These casts unbox directly, so this resource must be a double and TextBoxsColor
                // a Color, or row creation throws InvalidCastException.
                name.FontSize = (double)GetStaticResource("dropDownItemFontSize");
                name.LineBreakMode = LineBreakMode.TailTruncation;
                name.HorizontalOptions = LayoutOptions.Start;
                name.VerticalOptions = LayoutOptions.Center;
                Xamarin.Forms.Grid.SetColumn(name, 1);
                grid.Children.Add(name);

                return grid;
            });
        }

        private object GetStaticResource(string key)
        {
            // Page resources are checked first, so a key defined there shadows an
            // application-level value with the same key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}

/*
 * Builds the site list's item template as a two-column grid holding a flag image and a plant
 * label, bound to the item's Flag_ISO and Plant values. Tapping an item runs the SiteTapped
 * command of the nearest ancestor SitesManagerViewModel, with the item itself as parameter.
 */
using Acr.UserDialogs;
using GEOS.Models.CRM;
using GEOS.ViewModels;
using GEOS.ViewModels.CRM.Sites;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
    public partial class SitesManager : ContentPage
    {
        private DataTemplate CreateSiteItemTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own grid, gesture
            // recognizer and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(35, 0, 25, 5)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Grid.SetRow(grid, 40);

                var tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SiteTapped",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SitesManagerViewModel))));
                // The "." path passes the whole bound item rather than one of its properties.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var flagImage = new Image
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.Center
                };
                // No column is set, so the image sits in column 0, whose 35-unit width matches the
                // image size.
                flagImage.SetBinding(Image.SourceProperty, nameof(CustomerClass.Flag_ISO));
                grid.Children.Add(flagImage);

                var plantLabel = new Label
                {
                    FontSize = (double)FindResource("dropDownItemFontSize"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    TextColor = Color.DarkGray
                };
                plantLabel.SetBinding(Label.TextProperty, nameof(CustomerClass.Plant));
                Grid.SetColumn(plantLabel, 1);
                grid.Children.Add(plantLabel);

                return grid;
            });
        }

        /// <summary>
        /// Page-level entries take precedence over application-level ones with the same key, and a
        /// key found in neither yields null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

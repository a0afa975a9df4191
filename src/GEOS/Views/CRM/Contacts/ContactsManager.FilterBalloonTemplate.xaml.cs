/*
 * Builds, in code, the item template for active-filter tags on the contacts page: a rounded pill
 * showing each item's ValueToDisplay beside a close icon. Tapping the icon runs the page's
 * ClearSearchBar handler and the view model's RemoveFromFilter command, passing the tapped item.
 */
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels.CRM.Contacts;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Contacts
{
    public partial class ContactsManager : ContentPage
    {
        /// <summary>
        /// Looks in the page's own resources first, then in the application's; the fallback indexer
        /// is unchecked, so a key found in neither dictionary fails there instead of returning
        /// null.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        // Tag of an active filter with a close icon
        private DataTemplate CreateFilterBallonTemplate()
        {
            // The factory runs once per displayed item, so each tag gets its own controls, and the
            // bindings below resolve against that item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 5, 5)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });

                var background = new BoxView
                {
                    BackgroundColor = (Color)GetStaticResource("Primary"),
                    CornerRadius = new CornerRadius(12)
                };
                // Spanning both auto-width columns makes the pill sit behind the label and the
                // icon; in the 28-unit row, a radius of 12 gives nearly round ends.
                Grid.SetColumnSpan(background, 2);
                grid.Children.Add(background);

                var label = new Label
                {
                    TextColor = Color.White,
                    Margin = new Thickness(12.5, 0, 2.5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "ValueToDisplay");
                grid.Children.Add(label);

                var closeImage = new Image
                {
                    Source = ImageSource.FromFile("ic_closeWhite.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14,
                    HeightRequest = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(closeImage, 1);
                TouchEffect.SetPressedOpacity(closeImage, 0.2);

                var tap = new TapGestureRecognizer();
                // "." binds the parameter to the item itself, so the command receives the filter
                // to drop.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tap.Tapped += ClearSearchBar;
                // The item's own binding context is the filter, so the command comes from the
                // nearest ancestor whose binding context is a ContactsManagerViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "RemoveFromFilter",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ContactsManagerViewModel))));
                closeImage.GestureRecognizers.Add(tap);
                grid.Children.Add(closeImage);

                return grid;
            });
        }
    }
}

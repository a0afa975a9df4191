/*
 * Builds, in code, the view for one customer row in a contacts list. The row is a two-column grid:
 * a small round badge holding the customer's abbreviation, then a stack of name, job title and a
 * flag/group/plant line, with each text and image bound to properties of the row's item. Tapping
 * anywhere on the row sends that item to the CustomerTapped command of the enclosing
 * ContactsManagerViewModel. The method returns the root grid as an object.
 */
using Acr.UserDialogs;
using GEOS.Services;
using GEOS.ViewModels.CRM.Contacts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Contacts
{
    public partial class ContactsManager : ContentPage
    {
        /// <summary>
        /// Holds no state, so each call to LoadDataTemplate builds a new, independent view tree and
        /// one instance can produce every row.
        /// </summary>
        private sealed class CustomerItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // The application resources must contain a "Primary" entry holding a Color, since
                // the cast assumes that type; it colours the badge border, the abbreviation and
                // the name.
                Color primary = (Color)Application.Current.Resources["Primary"];

                var grid = new Grid
                {
                    Padding = new Thickness(8)
                };
                // Column 0 sizes to the badge and column 1 takes the remaining width, so long text
                // truncates instead of pushing the badge off the row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's own binding context is the customer item, so the command is looked up
                // on the nearest ancestor whose BindingContext is a ContactsManagerViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CustomerTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ContactsManagerViewModel))));
                // The "." path passes the whole bound item as the command parameter, not one of
                // its properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // The corner radius differs between iOS and the other platforms; both values
                // exceed half of the 15-unit size request.
                var badge = new Frame
                {
                    CornerRadius = Device.RuntimePlatform == Device.iOS ? 26.5f : 50f,
                    BackgroundColor = Color.LightGray,
                    BorderColor = primary,
                    HeightRequest = 15,
                    WidthRequest = 15,
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HasShadow = false
                };
                Grid.SetColumn(badge, 0);

                var abbreviation = new Label
                {
                    FontSize = 14,
                    TextColor = primary,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                abbreviation.SetBinding(Label.TextProperty, "NameAbbreviation");
                // Negative padding on Android and negative margin on iOS give the 14-point
                // abbreviation more room inside the 15-unit badge; other platforms get neither
                // adjustment.
                if (Device.RuntimePlatform == Device.Android)
                    abbreviation.Padding = new Thickness(-4);
                if (Device.RuntimePlatform == Device.iOS)
                    abbreviation.Margin = new Thickness(-7.5);
                badge.Content = abbreviation;
                grid.Children.Add(badge);

                var details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5),
                    Spacing = -1,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(details, 1);

                var name = new Label
                {
                    FontSize = 18,
                    TextColor = primary,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 0, 0, -2)
                };
                name.SetBinding(Label.TextProperty, "Name");
                details.Children.Add(name);

                var jobTitle = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.DarkGray
                };
                jobTitle.SetBinding(Label.TextProperty, "JobTitle");
                details.Children.Add(jobTitle);

                // The children are added as flag, group, a literal "-" separator, then plant, and
                // appear left to right in that order.
                var location = new StackLayout { Orientation = StackOrientation.Horizontal };

                var flag = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center
                };
                flag.SetBinding(Image.SourceProperty, "CountryFlag");
                location.Children.Add(flag);

                var group = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                group.SetBinding(Label.TextProperty, "Group");
                location.Children.Add(group);

                var separator = new Label
                {
                    Text = "-",
                    FontSize = 13,
                    TextColor = Color.DarkGray,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center
                };
                location.Children.Add(separator);

                var plant = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                plant.SetBinding(Label.TextProperty, "Plant");
                location.Children.Add(plant);

                // The location line is added last, so it sits below the job title, and the details
                // stack goes into column 1 of the grid.
                details.Children.Add(location);
                grid.Children.Add(details);
                return grid;
            }
        }
    }
}

/*
 * Builds the row view for each customer in the customer-selection popup, entirely in code rather
 * than XAML. CustomerItemTemplate wraps CreateCustomerItemView in a DataTemplate, so each realised
 * item gets its own new tree of labels, a rounded avatar frame and a tap gesture. The labels bind
 * to the customer's NameAbbreviation, Name, Group and Plant. Tapping the row sends that customer
 * object to the popup's CustomerTapped command. Colours come from the Primary resource, which is
 * looked up again on every read of PrimaryColor.
 */
using GEOS.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class PopUpToSelectCostumer : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Expression-bodied, so each read returns a new DataTemplate, and the factory delegate
        /// runs once for every item the list creates.
        /// </summary>
        private DataTemplate CustomerItemTemplate => new DataTemplate(CreateCustomerItemView);

        /// <summary>
        /// Prefers a Primary entry in the page's own resources and otherwise reads the
        /// application's; the application indexer throws if the key is missing there too.
        /// </summary>
        private Color PrimaryColor => Resources.TryGetValue("Primary", out var value)
            ? (Color)value
            : (Color)Application.Current.Resources["Primary"];

        /// <summary>
        /// The returned view receives the list item as its BindingContext, so every path-only
        /// binding below resolves against the customer model.
        /// </summary>
        private View CreateCustomerItemView()
        {
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is found by walking up the visual tree to the enclosing
            // PopUpToSelectCostumer, because the row's own binding context is the customer, not
            // the page.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("CustomerTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PopUpToSelectCostumer))));
            // The path "." passes the whole bound customer object as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var abbreviationLabel = new Label
            {
                FontSize = 13,
                TextColor = PrimaryColor,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            abbreviationLabel.SetBinding(Label.TextProperty, new Binding("NameAbbreviation"));
            // Negative padding on Android and negative margin on iOS let the abbreviation use
            // space beyond the 15-unit avatar's inner bounds.
            if (Device.RuntimePlatform == Device.Android)
                abbreviationLabel.Padding = new Thickness(-4);
            if (Device.RuntimePlatform == Device.iOS)
                abbreviationLabel.Margin = new Thickness(-7.5);

            var avatarFrame = new Frame
            {
                BackgroundColor = Color.LightGray,
                BorderColor = PrimaryColor,
                HeightRequest = 15,
                WidthRequest = 15,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = false,
                Content = abbreviationLabel
            };
            // The corner radius is set per platform; any other platform keeps the Frame default.
            if (Device.RuntimePlatform == Device.Android)
                avatarFrame.CornerRadius = 50f;
            else if (Device.RuntimePlatform == Device.iOS)
                avatarFrame.CornerRadius = 26.5f;
            // Column 0 of the grid below is Auto-sized, so it shrinks to fit the avatar, and
            // column 1 (Star) takes the remaining width for the details.
            Grid.SetColumn(avatarFrame, 0);

            var nameLabel = new Label
            {
                FontSize = 18,
                TextColor = PrimaryColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var groupLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.DarkGray,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            groupLabel.SetBinding(Label.TextProperty, new Binding("Group"));

            var separatorLabel = new Label
            {
                Text = "-",
                FontSize = 13,
                TextColor = Color.DarkGray,
                FontAttributes = FontAttributes.Bold
            };

            var plantLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.DarkGray,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            plantLabel.SetBinding(Label.TextProperty, new Binding("Plant"));

            // Group, a literal dash and Plant sit on one line, for example "Sales - North".
            var groupPlantLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            groupPlantLayout.Children.Add(groupLabel);
            groupPlantLayout.Children.Add(separatorLabel);
            groupPlantLayout.Children.Add(plantLabel);

            // A spacing of -1 pulls the name line and the group line one unit closer together.
            var detailsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5),
                Spacing = -1
            };
            Grid.SetColumn(detailsLayout, 1);
            detailsLayout.Children.Add(nameLabel);
            detailsLayout.Children.Add(groupPlantLayout);

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(avatarFrame);
            grid.Children.Add(detailsLayout);

            var rootLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(7)
            };
            // The tap is attached to the outermost layout, so a touch anywhere in the row, not
            // only on a label, fires the command.
            rootLayout.GestureRecognizers.Add(tapGesture);
            rootLayout.Children.Add(grid);
            return rootLayout;
        }
    }
}

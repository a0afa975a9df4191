/*
 * Builds, in code, the view for one employee row: a horizontal stack holding a two-column grid,
 * with a round initials badge and a photo in the first column and name, job title and plant labels
 * in the second. Tapping the row runs the AddEmployee command of the nearest ancestor whose
 * binding context is a SendReportViewModel, passing the row's own data item. All content is bound
 * by property name, so the item must expose NameAbbreviation, PhotoSource, Name, JobTitle and
 * Plant.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class SendReportPage : ContentPage
    {
        private sealed class EmployeeItemTemplate
        {
            /// <summary>
            /// Each call creates a new, unshared tree of views and returns its root typed as
            /// object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The cast needs a "Primary" entry in the application resources that holds a
                // Color; a missing key or another type throws here.
                var primaryColor = (Color)Application.Current.Resources["Primary"];

                var root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(7, 2, 7, 2)
                };

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command resolves only after the row sits in a visual tree below an element
                // whose binding context is a SendReportViewModel; until then the tap has no
                // command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("AddEmployee", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendReportViewModel))));
                // The "." path makes the parameter the row's whole data item, not one of its
                // properties.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGesture);

                var layoutGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // With no column set, this grid falls in column 0, the same cell the photo uses
                // later.
                var badgeGrid = new Grid
                {
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // A corner radius of 25 is half the badge grid's requested 50, which rounds the
                // box into a circle.
                var badgeBox = new BoxView
                {
                    CornerRadius = new CornerRadius(25),
                    BackgroundColor = primaryColor,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                badgeGrid.Children.Add(badgeBox);

                var abbreviationLabel = new Label
                {
                    FontSize = 13,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                abbreviationLabel.SetBinding(Label.TextProperty, "NameAbbreviation");
                badgeGrid.Children.Add(abbreviationLabel);

                layoutGrid.Children.Add(badgeGrid);

                var photoImage = new Image
                {
                    WidthRequest = 52,
                    HeightRequest = 52,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The photo shares column 0 with the badge and is added after it, so it draws on
                // top and the initials show only where the image leaves them visible.
                Grid.SetColumn(photoImage, 0);
                photoImage.SetBinding(Image.SourceProperty, "PhotoSource");
                layoutGrid.Children.Add(photoImage);

                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5),
                    Spacing = -1
                };
                // Column 1 has star width, so the details take whatever width the auto-sized first
                // column leaves.
                Grid.SetColumn(detailsLayout, 1);

                var nameLabel = new Label
                {
                    FontSize = 18,
                    TextColor = primaryColor,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                detailsLayout.Children.Add(nameLabel);

                var jobTitleLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.DarkGray
                };
                jobTitleLabel.SetBinding(Label.TextProperty, "JobTitle");
                detailsLayout.Children.Add(jobTitleLabel);

                var plantLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                plantLabel.SetBinding(Label.TextProperty, "Plant");
                detailsLayout.Children.Add(plantLabel);

                layoutGrid.Children.Add(detailsLayout);
                root.Children.Add(layoutGrid);
                return root;
            }
        }
    }
}

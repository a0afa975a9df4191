/*
 * Builds in code the visual tree for one employee row of the contacts list. The row has a
 * two-column grid: on the left, a circular initials badge with a photo over it; on the right, the
 * name, job title and plant. All text and image content is bound to the row's binding context. A
 * tap anywhere on the row sends that context to the EmployeeTapped command of the nearest ancestor
 * whose binding context is a ContactsPageViewModel. The root layout is returned as an object.
 */
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using ZXing.Net.Mobile.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.Services;

using GEOS.ViewModels;
using GEOS.Resources;

namespace GEOS.Views
{    
    public partial class ContactsPage : ContentPage
    {
        private sealed partial class EmployeeItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // The cast needs the "Primary" resource to be a Color. It is read once and shared
                // by the badge circle and the name label.
                var primaryColor = (Color)Application.Current.Resources["Primary"];

                var itemLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(8)
                };

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's own binding context is the employee item, so the command is found by
                // walking up to an ancestor whose binding context is a ContactsPageViewModel.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("EmployeeTapped",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ContactsPageViewModel))));
                // The path "." passes the whole bound item, not one of its properties, as the
                // command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemLayout.GestureRecognizers.Add(tapGesture);

                var itemGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var initialsGrid = new Grid
                {
                    HeightRequest = 55,
                    WidthRequest = 55,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var initialsCircle = new BoxView
                {
                    CornerRadius = new CornerRadius(27.5),
                    BackgroundColor = primaryColor
                };
                initialsGrid.Children.Add(initialsCircle);

                var initialsLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                initialsLabel.SetBinding(Label.TextProperty, new Binding("NameAbbreviation"));
                initialsGrid.Children.Add(initialsLabel);

                // No column is set, so the badge takes the default cell, column 0 and row 0.
                itemGrid.Children.Add(initialsGrid);

                var photoImage = new Image
                {
                    WidthRequest = 57,
                    HeightRequest = 57,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The photo shares column 0 with the badge and is added after it, so it draws on
                // top. At 57 units it is slightly larger than the 55-unit circle and covers it
                // fully when an image loads; with no image, the initials stay visible.
                Grid.SetColumn(photoImage, 0);
                photoImage.SetBinding(Image.SourceProperty, new Binding("PhotoSource"));
                itemGrid.Children.Add(photoImage);

                // A spacing of -1 pulls the three stacked labels one unit closer, tightening the
                // text block.
                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5),
                    Spacing = -1
                };
                Grid.SetColumn(detailsLayout, 1);

                var nameLabel = new Label
                {
                    FontSize = 18,
                    TextColor = primaryColor,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                detailsLayout.Children.Add(nameLabel);

                var jobTitleLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.DarkGray
                };
                jobTitleLabel.SetBinding(Label.TextProperty, new Binding("JobTitle"));
                detailsLayout.Children.Add(jobTitleLabel);

                var plantLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                plantLabel.SetBinding(Label.TextProperty, new Binding("Plant"));
                detailsLayout.Children.Add(plantLabel);

                itemGrid.Children.Add(detailsLayout);
                // The grid is the row layout's only child. That layout holds the tap gesture, so a
                // tap on any part of the row fires the command.
                itemLayout.Children.Add(itemGrid);

                return itemLayout;
            }
        }
    }
}

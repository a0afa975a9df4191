/*
 * Builds in code the visual tree for one service row in a list: a selection checkbox beside a
 * tappable content area showing a status badge, job image, offer, group with flag, date and a
 * separator. Item fields bind to the row's own binding context. Checkbox visibility, the tap
 * command and the long-press command instead bind to the nearest ancestor whose binding context is
 * a ServicesManagerViewModel. LoadDataTemplate resolves the contrast converter through
 * FindStaticResource, so parentValues must be set before it runs.
 */
namespace GEOS.Views.TSM.Services {
    using System.Collections.Generic;
    using GEOS.ViewModels.TSM.Services;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.Forms;


    public partial class ServicesManager : ContentPage {

        private sealed partial class ServiceDataTemplate {
            /// <summary>
            /// Searched in array order by FindStaticResource, where only VisualElement entries are
            /// checked. It must be non-null before LoadDataTemplate runs, or the foreach throws.
            /// </summary>
            internal object[] parentValues;


            /// <summary>
            /// Builds a new, unshared tree on each call and returns its root Grid. The resource
            /// lookup for the converter happens here, so a missing key fails while the row is
            /// built, not later during binding.
            /// </summary>
            internal object LoadDataTemplate() {
                var selectionBox = new CheckBox {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(-5, 5, -8, 0)
                };
                selectionBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                // Bound to the view model's LongPressActive rather than to the item, so checkboxes
                // appear or hide on every row at once.
                selectionBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("LongPressActive", source: ViewModelSource()));

                var statusBadge = new BoxView {
                    HeightRequest = 15,
                    CornerRadius = new CornerRadius(7),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                statusBadge.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

                var statusLabel = new Label {
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                statusLabel.SetBinding(Label.TextProperty, "StatusName");
                // Uses the same StatusColor as the badge, passed through the contrast converter so
                // the text stays readable on it. FindStaticResource throws KeyNotFoundException if
                // the key is in neither place it searches.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor", converter: (IValueConverter)FindStaticResource("ColorContrastConverter")));

                var statusGrid = new Grid {
                    Margin = new Thickness(0, -2.5, 0, -2.5)
                };
                // Row is left at its default of 0, so the status sits top right. Badge and label
                // share the one cell and overlap, with the label drawn over the badge because it
                // was added later.
                Grid.SetColumn(statusGrid, 2);
                statusGrid.Children.Add(statusBadge);
                statusGrid.Children.Add(statusLabel);

                var jobImage = new FFImageLoading.Forms.CachedImage {
                    HeightRequest = 37.5,
                    WidthRequest = 37.5,
                    LoadingPlaceholder = ImageSource.FromFile("empty.jpg"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                jobImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageType");

                var imageGrid = new Grid {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                // Starting at row 1 and spanning 2 rows covers both 24-unit rows, which is 48
                // units for a 40-unit image box.
                Grid.SetRowSpan(imageGrid, 2);
                Grid.SetRow(imageGrid, 1);
                Grid.SetColumn(imageGrid, 0);
                imageGrid.Children.Add(jobImage);

                var offerLabel = new Label {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                offerLabel.SetBinding(Label.TextProperty, "Offer");
                Grid.SetColumn(offerLabel, 1);
                Grid.SetRow(offerLabel, 1);

                var flagImage = new Image {
                    WidthRequest = 25
                };
                flagImage.SetBinding(Image.SourceProperty, "GroupCountry_Flag");
                Grid.SetColumn(flagImage, 0);

                var groupLabel = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                groupLabel.SetBinding(Label.TextProperty, "GroupCompleteInfo");
                Grid.SetColumn(groupLabel, 1);

                // The flag takes only its own width in the Auto column, and the group text fills
                // the rest.
                var groupGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 1
                };
                // Spanning columns 1 and 2 lets the group text run under the date column too.
                Grid.SetRow(groupGrid, 2);
                Grid.SetColumn(groupGrid, 1);
                Grid.SetColumnSpan(groupGrid, 2);
                groupGrid.Children.Add(flagImage);
                groupGrid.Children.Add(groupLabel);

                var dateLabel = new Label {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray,
                    HorizontalOptions = LayoutOptions.End
                };
                dateLabel.SetBinding(Label.TextProperty, "DateToDisplay");
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 2);

                var separator = new BoxView {
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                // Row 3 is 0.5 units tall, so this becomes a thin line across all three columns.
                // The negative margins stretch it past the grid's 4-unit padding.
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);

                // Rows are 0 status, 1 offer and date, 2 group, 3 separator. Columns are image,
                // flexible text, and status or date.
                var contentGrid = new Grid {
                    Padding = new Thickness(4),
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 24 },
                        new RowDefinition { Height = 24 },
                        new RowDefinition { Height = 0.5 }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                contentGrid.Children.Add(statusGrid);
                contentGrid.Children.Add(imageGrid);
                contentGrid.Children.Add(offerLabel);
                contentGrid.Children.Add(groupGrid);
                contentGrid.Children.Add(dateLabel);
                contentGrid.Children.Add(separator);

                var tapGesture = new TapGestureRecognizer {
                    NumberOfTapsRequired = 1
                };
                // "." passes the row's item itself to ServiceTapped, so the command knows which
                // service was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ServiceTapped", source: ViewModelSource()));

                var itemLayout = new StackLayout();
                Grid.SetColumn(itemLayout, 1);
                // Halves the opacity while pressed. The long-press command has no bound parameter,
                // unlike the tap command.
                TouchEffect.SetPressedOpacity(itemLayout, 0.5);
                itemLayout.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("LongPressCommand", source: ViewModelSource()));
                itemLayout.GestureRecognizers.Add(tapGesture);
                itemLayout.Children.Add(contentGrid);

                var rootGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // The checkbox stays in the default column 0, which is Auto and collapses when the
                // checkbox is hidden. itemLayout was set to column 1.
                rootGrid.Children.Add(selectionBox);
                rootGrid.Children.Add(itemLayout);
                return rootGrid;
            }

            /// <summary>
            /// A new source per binding. It walks up the visual tree to the first ancestor whose
            /// BindingContext is a ServicesManagerViewModel, so it resolves only once the row is
            /// attached inside such a page.
            /// </summary>
            private static RelativeBindingSource ViewModelSource() {
                return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ServicesManagerViewModel));
            }

            /// <summary>
            /// The first match wins: parentValues in order, then application resources. For
            /// example, a key defined both on a parent element and in the application resolves to
            /// the parent's value.
            /// </summary>
            private object FindStaticResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}

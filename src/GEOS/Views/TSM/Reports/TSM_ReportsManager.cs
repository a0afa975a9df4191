/*
 * Builds, in code, the view for one report row in the reports list, as a grid of four rows and
 * three columns whose parts all bind to properties of the row's report item. Tapping the row runs
 * the ReportClicked command of the nearest ancestor whose BindingContext is a
 * TSM_ReportsManagerViewModel, passing the item's Id. Colors and a converter come from
 * FindResource, which checks the elements in parentValues before the application resources, so
 * parentValues must be set before LoadDataTemplate runs.
 */
namespace GEOS.Views.TSM.Reports {
    using System.Linq;
    using GEOS.ViewModels.TSM.Reports;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    
    
    public partial class TSM_ReportsManager : ContentPage {
        
        private sealed partial class ReportItemTemplate {
            /// <summary>
            /// Elements searched in order for resources by FindResource; it must not be null when
            /// LoadDataTemplate runs, or the foreach there throws a NullReferenceException.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new view tree on each call, with bindings only and no data, so each list
            /// cell gets its own elements and shows whatever item becomes its BindingContext.
            /// </summary>
            internal object LoadDataTemplate() {
                // Rows are header, group line, services line and a 0.5-high separator; columns are
                // code block, a star column that takes the remaining width, and a right-hand
                // column sized to its content.
                Grid reportGrid = new Grid {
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
                // Sets the touch effect's pressed opacity, so the whole row shows at 65% opacity
                // while pressed.
                reportGrid.SetValue(TouchEffect.PressedOpacityProperty, 0.65);

                TapGestureRecognizer reportTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The parameter is the item's own Id, because the binding has no source and so
                // resolves against the row's item.
                reportTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
                // The command lives on the page's view model, not on the item, so the binding
                // climbs to the first ancestor whose BindingContext is a
                // TSM_ReportsManagerViewModel.
                reportTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ReportClicked",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TSM_ReportsManagerViewModel))));
                reportGrid.GestureRecognizers.Add(reportTap);

                // Status badge
                Grid statusGrid = new Grid { HorizontalOptions = LayoutOptions.End };
                // Spanning all three columns with End alignment puts the badge at the right edge
                // of the whole row, above the date column.
                Grid.SetColumnSpan(statusGrid, 3);

                // No width is set, so the box fills the cell, whose width comes from the label; a
                // height of 15 with a radius of 7 gives rounded ends.
                BoxView statusBox = new BoxView {
                    HeightRequest = 15,
                    CornerRadius = new CornerRadius(7)
                };
                statusBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColor"));
                statusGrid.Children.Add(statusBox);

                // The 20-unit side padding makes the badge 40 units wider than the status text,
                // and NoWrap keeps the text on a single line.
                Label statusLabel = new Label {
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("StatusName"));
                // Both the text color and the badge background bind to StatusColor, and the text
                // color passes through the converter resource, so the two stay tied to the same
                // value.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor",
                    converter: (IValueConverter)FindResource("ColorContrastConverter")));
                statusGrid.Children.Add(statusLabel);
                reportGrid.Children.Add(statusGrid);

                // Report code
                StackLayout codeStack = new StackLayout {
                    Spacing = -5,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRowSpan(codeStack, 3);
                Grid.SetColumn(codeStack, 0);

                Label codeLabel = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    TextColor = (Color)FindResource("Primary"),
                    FontAttributes = FontAttributes.Bold
                };
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                codeStack.Children.Add(codeLabel);

                Image listImage = new Image {
                    Source = "ic_list",
                    WidthRequest = 60,
                    HeightRequest = 60
                };
                codeStack.Children.Add(listImage);
                reportGrid.Children.Add(codeStack);

                // Group
                Grid groupGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 1
                };
                // Flag and group text sit in the middle column of the second row, beside the date.
                Grid.SetRow(groupGrid, 1);
                Grid.SetColumn(groupGrid, 1);

                Image flagImage = new Image { WidthRequest = 25 };
                Grid.SetColumn(flagImage, 0);
                flagImage.SetBinding(Image.SourceProperty, new Binding("GroupCountry_Flag"));
                groupGrid.Children.Add(flagImage);

                Label groupLabel = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                Grid.SetColumn(groupLabel, 1);
                groupLabel.SetBinding(Label.TextProperty, new Binding("GroupInfo"));
                groupGrid.Children.Add(groupLabel);
                reportGrid.Children.Add(groupGrid);

                // Services and number of days
                StackLayout servicesStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(servicesStack, 2);
                Grid.SetColumn(servicesStack, 1);

                Label servicesLabel = new Label();
                servicesLabel.SetBinding(Label.TextProperty, new Binding("Services"));
                servicesStack.Children.Add(servicesLabel);

                Label separatorLabel = new Label { Text = "|" };
                servicesStack.Children.Add(separatorLabel);

                Label numberDaysLabel = new Label();
                numberDaysLabel.SetBinding(Label.TextProperty, new Binding("NumberDays"));
                servicesStack.Children.Add(numberDaysLabel);
                reportGrid.Children.Add(servicesStack);

                // Work log creators
                Grid workLogsGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = 66 },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    ColumnSpacing = 1
                };
                // Creator images and the extra-count bubble go in the right column of the third
                // row; the fixed width of 66 on the first column limits how much of the horizontal
                // image list shows.
                Grid.SetRow(workLogsGrid, 2);
                Grid.SetColumn(workLogsGrid, 2);

                CollectionView workLogsImages = new CollectionView {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    ItemsLayout = LinearItemsLayout.Horizontal
                };
                workLogsImages.SetBinding(ItemsView.ItemsSourceProperty, new Binding("WorkLogsImages"));

                // Each entry in WorkLogsImages is drawn with the template from
                // CreateWorkLogImageTemplate.
                workLogsImages.ItemTemplate = CreateWorkLogImageTemplate();
                workLogsGrid.Children.Add(workLogsImages);

                Grid moreCreatorsGrid = new Grid();
                Grid.SetColumn(moreCreatorsGrid, 1);
                // The count bubble shows only while MoreThan3WorklogCreators is true.
                moreCreatorsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("MoreThan3WorklogCreators"));

                // A 22×22 box with a corner radius of 11, half its side, is drawn as a circle.
                BoxView moreCreatorsBox = new BoxView {
                    CornerRadius = new CornerRadius(11),
                    BackgroundColor = (Color)FindResource("Primary"),
                    HeightRequest = 22,
                    WidthRequest = 22,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                moreCreatorsGrid.Children.Add(moreCreatorsBox);

                Label workLogCountLabel = new Label {
                    TextColor = Color.White,
                    FontSize = 9,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                workLogCountLabel.SetBinding(Label.TextProperty, new Binding("WorkLogCountString"));
                moreCreatorsGrid.Children.Add(workLogCountLabel);
                workLogsGrid.Children.Add(moreCreatorsGrid);
                reportGrid.Children.Add(workLogsGrid);

                // Date
                Label dateLabel = new Label {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray,
                    HorizontalOptions = LayoutOptions.End
                };
                dateLabel.SetBinding(Label.TextProperty, new Binding("DateToDisplay"));
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 2);
                reportGrid.Children.Add(dateLabel);

                // Separator line
                BoxView separatorLine = new BoxView {
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                // The line takes the 0.5-high last row across all columns, and its -10 side
                // margins extend it 10 units past the cell edges on both sides.
                Grid.SetRow(separatorLine, 3);
                Grid.SetColumnSpan(separatorLine, 3);
                reportGrid.Children.Add(separatorLine);

                return reportGrid;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match in a VisualElement's own
            /// resources; entries that aren't VisualElements are skipped.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Only when no element in parentValues has the key is the application-wide
                // dictionary used. The callers cast the result to Color or IValueConverter, so a
                // value of another type fails at that cast.
                return Application.Current.Resources[key];
            }
        }
    }
}

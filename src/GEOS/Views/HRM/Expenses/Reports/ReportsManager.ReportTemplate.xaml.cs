/*
 * Builds, in code, the item template for a list of expense reports, where each generated row binds
 * to one report object as its item. Selection, long-press and tap behaviour are not taken from the
 * item. They bind to the nearest ancestor whose binding context is a ReportsManagerViewModel, so
 * the page view model owns selection mode and commands. LoadDataTemplate nests the views as
 * follows: a checkbox column beside a tappable stack, and that stack wraps a four-row content grid
 * for header, name, counts and separator. Colours and the contrast converter are fetched by key
 * through AppResource and cast, so a key holding a value of another type throws when a row is
 * built.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using GEOS.ViewModels.HRM.Expenses.Reports;
using GEOS.Models;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class ReportsManager : ContentPage
    {
        /// <summary>
        /// The delegate passed to DataTemplate runs each time the list needs a new row view, so
        /// every row gets its own freshly built tree and no view instance is shared between items.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Resolves the path against the first ancestor whose BindingContext is a
                // ReportsManagerViewModel rather than against the row's report, so per-page state
                // such as LongPressActive reaches every row. Without such an ancestor the binding
                // has no source and the bound property keeps its default.
                Binding AncestorBinding(string path)
                {
                    return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ReportsManagerViewModel)));
                }

                // The auto column holds the selection checkbox and the star column gives the
                // report content all remaining width.
                Grid grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                // Negative left and right margins pull the checkbox tight against the screen edge
                // and the report content.
                CheckBox selectionCheckBox = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(-5, 0, -10, 0)
                };
                // CheckBox.IsChecked binds two-way by default, so toggling the box writes straight
                // back to the report's IsSelected.
                selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                // The checkbox shows only while the view model's LongPressActive is true, that is,
                // while selection mode is on.
                selectionCheckBox.SetBinding(VisualElement.IsVisibleProperty, AncestorBinding("LongPressActive"));
                grid.Children.Add(selectionCheckBox);

                StackLayout reportLayout = new StackLayout
                {
                    Margin = new Thickness(-5, 0, 0, -5)
                };
                Grid.SetColumn(reportLayout, 1);
                // Pressed opacity of 0.5 gives touch feedback. The long-press command comes from
                // the view model, and no long-press parameter is bound here.
                TouchEffect.SetPressedOpacity(reportLayout, 0.5);
                reportLayout.SetBinding(TouchEffect.LongPressCommandProperty, AncestorBinding("LongPressCommand"));

                TapGestureRecognizer tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, AncestorBinding("ReportTapped"));
                // The "." path passes the whole report item as the parameter, so ReportTapped
                // knows which report was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                reportLayout.GestureRecognizers.Add(tapGesture);

                // Rows are header (auto), name/date (24), counts/total (24) and a 0.5-high
                // separator. Columns are a fixed 54-wide company column, a flexible middle and an
                // auto right column.
                Grid contentGrid = new Grid
                {
                    Padding = new Thickness(4),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(0.5) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(54) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                Grid headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    HeightRequest = 15,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The header has no row or column set, so it sits in row 0 and spans all three
                // columns.
                Grid.SetColumnSpan(headerGrid, 3);

                Label codeLabel = new Label
                {
                    // Label properties
                    TextColor = (Color)AppResource("Secondary"),
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center
                };
                codeLabel.SetBinding(Label.TextProperty, "Code");
                headerGrid.Children.Add(codeLabel);

                BoxView statusBox = new BoxView
                {
                    //BoxView properties
                    CornerRadius = new CornerRadius(7),
                    VerticalOptions = LayoutOptions.Center
                };
                // The status box and the status label below share column 1, so the label draws on
                // top of the coloured box.
                Grid.SetColumn(statusBox, 1);
                statusBox.SetBinding(VisualElement.BackgroundColorProperty, "HtmlStatusColor");
                headerGrid.Children.Add(statusBox);

                Label statusLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(statusLabel, 1);
                statusLabel.SetBinding(Label.TextProperty, "StatusName");
                // Text colour is derived from the same HtmlStatusColor through the converter, so
                // the status name stays readable on its own background colour.
                statusLabel.SetBinding(Label.TextColorProperty, "HtmlStatusColor", converter: (IValueConverter)AppResource("ColorContrastConverter"));
                headerGrid.Children.Add(statusLabel);

                contentGrid.Children.Add(headerGrid);

                // Negative spacing pulls the icon up under the company name so both fit in the two
                // 24-high rows.
                StackLayout companyLayout = new StackLayout
                {
                    //StackLayout properties
                    Spacing = -10
                };
                Grid.SetRow(companyLayout, 1);
                Grid.SetColumn(companyLayout, 0);
                // Spanning rows 1 and 2 of the 54-wide column places the company block beside both
                // the name line and the counts line.
                Grid.SetRowSpan(companyLayout, 2);

                Label companyLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    TextColor = (Color)AppResource("Primary"),
                    FontAttributes = FontAttributes.Bold
                };
                // This path goes through Company, so when Company is null the label shows no text.
                companyLabel.SetBinding(Label.TextProperty, "Company.Name");
                companyLayout.Children.Add(companyLabel);
                companyLayout.Children.Add(new Image
                {
                    Source = "ic_list"
                });
                contentGrid.Children.Add(companyLayout);

                Label nameLabel = new Label
                {
                    //Label properties
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                contentGrid.Children.Add(nameLabel);

                // Shows expense count and day count side by side, split by a literal "|" label.
                StackLayout countsLayout = new StackLayout
                {
                    //StackLayout properties
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(countsLayout, 2);
                Grid.SetColumn(countsLayout, 1);

                Label expensesLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray
                };
                expensesLabel.SetBinding(Label.TextProperty, "NumberExpenses");
                countsLayout.Children.Add(expensesLabel);
                countsLayout.Children.Add(new Label
                {
                    TextColor = Color.DimGray,
                    Text = "|",
                    FontSize = 16
                });
                Label daysLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray
                };
                daysLabel.SetBinding(Label.TextProperty, "NumberDays");
                countsLayout.Children.Add(daysLabel);
                contentGrid.Children.Add(countsLayout);

                // The date sits right-aligned in row 1 of the auto column, opposite the report
                // name.
                Label dateLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 14,
                    TextColor = Color.DimGray
                };
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 2);
                dateLabel.SetBinding(Label.TextProperty, "DateToDisplay");
                contentGrid.Children.Add(dateLabel);

                // The total sits in row 2 of the right column, opposite the counts line.
                Label totalLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = (Color)AppResource("Primary"),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(totalLabel, 2);
                Grid.SetRow(totalLabel, 2);
                totalLabel.SetBinding(Label.TextProperty, "TotalMoney");
                contentGrid.Children.Add(totalLabel);

                BoxView separator = new BoxView
                {
                    //BoxView properties
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0)
                };
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);
                contentGrid.Children.Add(separator);

                // The content grid goes inside the tappable stack so taps and long presses
                // anywhere on it reach the bound commands. The stack then goes into the star
                // column of the root grid.
                reportLayout.Children.Add(contentGrid);
                grid.Children.Add(reportLayout);

                return grid;
            });
        }
    }
}

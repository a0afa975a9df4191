/*
 * Builds in code the visual tree for one row of an expense search list: a tappable StackLayout
 * wrapping a grid with a header of attendee and status badges, a round type icon with type and
 * summary text, a date, amount and payment block, and a thin separator. Each displayed value is
 * bound by property name to the row's binding context, so the tree shows data only once an expense
 * object becomes its context. The tap command is taken from an ancestor's SearchExpensesViewModel
 * instead. Two shared resources, a color and a converter, come through FindResource, which reads
 * parentValues, so that array has to be assigned before LoadDataTemplate runs.
 */
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Expenses
{
    public partial class SearchExpensesPage : ContentPage
    {
        private sealed partial class ExpenseItemTemplate
        {
            /// <summary>
            /// Candidate resource holders, searched in array order by FindResource; entries that
            /// are not VisualElements are skipped, and the array itself must not be null when a
            /// lookup happens.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates a fresh, unshared set of controls, so every row gets its own tree;
            /// the bindings are stored by path and resolve against whatever binding context the
            /// returned layout later inherits.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var expenseLayout = new StackLayout();

                // A single tap is enough to fire the command.
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // FindAncestorBindingContext makes ExpenseTapped come from the nearest ancestor
                // whose context is a SearchExpensesViewModel, because the row's own context is the
                // expense item, which holds no such command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ExpenseTapped",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(SearchExpensesViewModel))));
                // The parameter is read from the row item, so the command receives the tapped
                // expense's ID.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                // Attaching the gesture to the outer layout makes a tap anywhere on the row count.
                expenseLayout.GestureRecognizers.Add(tapGesture);

                var rowGrid = new Grid { Padding = new Thickness(4) };
                // Row 0 sizes to the header, rows 1 and 2 are fixed at 24 each for type and
                // summary, and row 3 is a 0.5-high strip for the separator.
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });
                // Column 0 is fixed at 54 for the type icon, column 1 takes the remaining width
                // for text, and column 2 sizes to the date and amount block.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(54) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Header: attendees badge, attendees icon and status badge
                var headerGrid = new Grid { HorizontalOptions = LayoutOptions.End };
                // Spanning all three columns and using HorizontalOptions End keeps the badges at
                // the right edge of the row.
                Grid.SetColumnSpan(headerGrid, 3);
                Grid.SetRow(headerGrid, 0);
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var attendeesGrid = new Grid();
                // The employee icon binds to the same flag, so the count badge and icon appear or
                // disappear together.
                attendeesGrid.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");

                var attendeesBadge = new BoxView
                {
                    CornerRadius = new CornerRadius(10),
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // When "Primary" is missing or not a Color, the badge keeps its default
                // background.
                if (FindResource("Primary") is Color primaryColor)
                    attendeesBadge.BackgroundColor = primaryColor;
                attendeesGrid.Children.Add(attendeesBadge);

                var attendeesLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 11
                };
                attendeesLabel.SetBinding(Label.TextProperty, "NumberAttendees");
                attendeesGrid.Children.Add(attendeesLabel);
                headerGrid.Children.Add(attendeesGrid);

                var employeeIcon = new Image
                {
                    Source = "ic_employeeBlue",
                    Margin = new Thickness(-7.5, 0, -2.5, 0),
                    HeightRequest = 20
                };
                Grid.SetColumn(employeeIcon, 1);
                employeeIcon.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");
                headerGrid.Children.Add(employeeIcon);

                var statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                Grid.SetColumn(statusGrid, 2);

                // A corner radius of 7 on a height of 15 gives rounded ends; the badge's width
                // comes from the shared cell, which the label's 20-unit side padding widens.
                var statusBackground = new BoxView
                {
                    HeightRequest = 15,
                    CornerRadius = new CornerRadius(7)
                };
                statusBackground.SetBinding(VisualElement.BackgroundColorProperty, "HtmlStatusColor");
                statusGrid.Children.Add(statusBackground);

                var statusLabel = new Label
                {
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                statusLabel.SetBinding(Label.TextProperty, "StatusName");
                // The status text color is derived from HtmlStatusColor, the same value that
                // fills the badge behind it. If
                // the converter resource is missing the binding gets no converter.
                statusLabel.SetBinding(Label.TextColorProperty,
                    new Binding("HtmlStatusColor", converter: FindResource("ColorContrastConverter") as IValueConverter));
                statusGrid.Children.Add(statusLabel);
                headerGrid.Children.Add(statusGrid);
                rowGrid.Children.Add(headerGrid);

                // Expense type icon
                var typeIconGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 54,
                    WidthRequest = 54
                };
                // Rows 1 and 2 together give the icon cell 24 + 24 = 48 in height, in the 54-wide
                // column 0.
                Grid.SetRowSpan(typeIconGrid, 2);
                Grid.SetRow(typeIconGrid, 1);
                Grid.SetColumn(typeIconGrid, 0);

                // A radius of 27, half of the 54 size set on the grid, makes the colored
                // background a circle behind the 46-unit image.
                var typeIconBackground = new BoxView { CornerRadius = new CornerRadius(27) };
                typeIconBackground.SetBinding(VisualElement.BackgroundColorProperty, "HtmlColor");
                typeIconGrid.Children.Add(typeIconBackground);

                var typeIcon = new Image
                {
                    HeightRequest = 46,
                    WidthRequest = 46,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                typeIcon.SetBinding(Image.SourceProperty, "ImageName");
                typeIconGrid.Children.Add(typeIcon);
                rowGrid.Children.Add(typeIconGrid);

                var typeLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    FontAttributes = FontAttributes.Bold
                };
                typeLabel.SetBinding(Label.TextProperty, "TypeName");
                Grid.SetRow(typeLabel, 1);
                Grid.SetColumn(typeLabel, 1);
                rowGrid.Children.Add(typeLabel);

                // Tail truncation keeps a long summary on one line inside its 24-high row.
                var summaryLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                summaryLabel.SetBinding(Label.TextProperty, "Summary");
                Grid.SetRow(summaryLabel, 2);
                Grid.SetColumn(summaryLabel, 1);
                rowGrid.Children.Add(summaryLabel);

                // Date, amount and payment details
                var detailsGrid = new Grid { Margin = new Thickness(0, 0, 5, 0) };
                // Sits in column 2 across rows 1 and 2, with its own two 24-high rows matching the
                // type and summary rows beside it.
                Grid.SetColumn(detailsGrid, 2);
                Grid.SetRowSpan(detailsGrid, 2);
                Grid.SetRow(detailsGrid, 1);
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var dateGrid = new Grid();
                // The date row spans both detail columns so the date is right-aligned with the
                // attach icon after it.
                Grid.SetColumnSpan(dateGrid, 2);
                Grid.SetRow(dateGrid, 0);
                dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var dateLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                };
                dateLabel.SetBinding(Label.TextProperty, "Date");
                dateGrid.Children.Add(dateLabel);

                var attachIcon = new Image
                {
                    Source = "ic_attach",
                    WidthRequest = 17,
                    HeightRequest = 17
                };
                Grid.SetColumn(attachIcon, 1);
                // The attach icon shows only when HaveAttach is true; when hidden, its Auto column
                // can shrink and the date moves right.
                attachIcon.SetBinding(VisualElement.IsVisibleProperty, "HaveAttach");
                dateGrid.Children.Add(attachIcon);
                detailsGrid.Children.Add(dateGrid);

                var amountGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(amountGrid, 1);
                Grid.SetColumn(amountGrid, 0);
                amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var amountLabel = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(0, 80, 159),
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, -4, 0)
                };
                amountLabel.SetBinding(Label.TextProperty, "Tot_Amount");
                Grid.SetColumn(amountLabel, 0);
                amountGrid.Children.Add(amountLabel);

                var symbolLabel = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(0, 80, 159)
                };
                symbolLabel.SetBinding(Label.TextProperty, "Symbol");
                Grid.SetColumn(symbolLabel, 1);
                amountGrid.Children.Add(symbolLabel);
                detailsGrid.Children.Add(amountGrid);

                var paymentIcon = new Image
                {
                    WidthRequest = 17,
                    HeightRequest = 17
                };
                paymentIcon.SetBinding(Image.SourceProperty, "PaymentImage");
                // The payment icon shares row 1 with the amount, in the Auto column to its right.
                Grid.SetRow(paymentIcon, 1);
                Grid.SetColumn(paymentIcon, 1);
                detailsGrid.Children.Add(paymentIcon);
                rowGrid.Children.Add(detailsGrid);

                var separator = new BoxView
                {
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);
                rowGrid.Children.Add(separator);

                expenseLayout.Children.Add(rowGrid);
                return expenseLayout;
            }

            /// <summary>
            /// Returns the first match: parentValues elements in array order, then
            /// Application.Current resources; gives null when the key is found nowhere or no
            /// current application exists. For example, if a listed element and the application
            /// both define "Primary", the element's value wins.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Only the element's own dictionary is checked here.
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                return null;
            }
        }
    }
}

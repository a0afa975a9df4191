/*
 * Builds, in code, the view for one expense report entry, with its bindings resolved against that
 * view's BindingContext. The outer grid lays the entry out in four rows: a status pill, a name and
 * date row, a counts and total row, and a thin separator. A tap anywhere on the entry sends the
 * bound item to a command found on an ancestor's view model. Colours and the contrast converter
 * come from GetResource, which checks page resources first and then application resources.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class SearchReportsPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new tree of views, so every entry gets its own instances. Fixed row
        /// heights of 15 + 24 + 24 + 0.5 plus 4 padding on each side make each entry 71.5 units
        /// tall.
        /// </summary>
        private View CreateReportTemplate()
        {
            var itemGrid = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(0.5) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(53) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // The recognizer is attached to the outer grid, so taps on any child label count as
            // well.
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is looked up on the nearest ancestor whose BindingContext is a
            // SearchReportsViewModel, because the entry's own context is the report item, not the
            // page model.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ReportTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SearchReportsViewModel))));
            // The path "." passes the whole bound item as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            itemGrid.GestureRecognizers.Add(tapGesture);

            // A single Auto column sizes this grid to its widest child, so the pill is only as
            // wide as the status text.
            var statusGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.End
            };
            // Spanning all three columns and aligning End places the pill at the right edge of the
            // top row.
            Grid.SetColumnSpan(statusGrid, 3);

            // The height of 15 matches the first row, and a corner radius of 7, about half of it,
            // rounds the ends into a pill.
            var statusBox = new BoxView
            {
                HeightRequest = 15,
                CornerRadius = new CornerRadius(7)
            };
            statusBox.SetBinding(VisualElement.BackgroundColorProperty, "HtmlStatusColor");
            statusGrid.Children.Add(statusBox);

            // The label sits in the same cell as the box and is added after it, so it draws on
            // top. Its 20-unit side padding sets the pill's width.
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
            // The text colour is derived from the same status colour through the
            // ColorContrastConverter resource.
            statusLabel.SetBinding(Label.TextColorProperty,
                new Binding("HtmlStatusColor", converter: (IValueConverter)GetResource("ColorContrastConverter")));
            statusGrid.Children.Add(statusLabel);
            itemGrid.Children.Add(statusGrid);

            // Negative spacing pulls the icon 10 units up under the company name. The stack spans
            // rows 1 and 2, giving it 48 units of height.
            var companyStack = new StackLayout { Spacing = -10 };
            Grid.SetRowSpan(companyStack, 2);
            Grid.SetColumn(companyStack, 0);
            Grid.SetRow(companyStack, 1);

            var companyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = (Color)GetResource("Primary"),
                FontAttributes = FontAttributes.Bold
            };
            companyLabel.SetBinding(Label.TextProperty, "Company.Name");
            companyStack.Children.Add(companyLabel);
            companyStack.Children.Add(new Image { Source = "ic_list" });
            itemGrid.Children.Add(companyStack);

            // Tail truncation keeps long names inside the star column, so the date column keeps
            // its Auto width.
            var nameLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.DimGray,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetColumn(nameLabel, 1);
            Grid.SetRow(nameLabel, 1);
            itemGrid.Children.Add(nameLabel);

            var countsStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(countsStack, 2);
            Grid.SetColumn(countsStack, 1);

            var expensesLabel = new Label { FontSize = 16, TextColor = Color.DimGray };
            expensesLabel.SetBinding(Label.TextProperty, "NumberExpenses");
            countsStack.Children.Add(expensesLabel);

            countsStack.Children.Add(new Label { Text = "|", FontSize = 16, TextColor = Color.DimGray });

            var daysLabel = new Label { FontSize = 16, TextColor = Color.DimGray };
            daysLabel.SetBinding(Label.TextProperty, "NumberDays");
            countsStack.Children.Add(daysLabel);
            itemGrid.Children.Add(countsStack);

            var dateLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.DimGray
            };
            dateLabel.SetBinding(Label.TextProperty, "DateToDisplay");
            Grid.SetColumn(dateLabel, 2);
            Grid.SetRow(dateLabel, 1);
            itemGrid.Children.Add(dateLabel);

            var totalLabel = new Label
            {
                FontSize = 15,
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)GetResource("Primary"),
                FontAttributes = FontAttributes.Bold
            };
            totalLabel.SetBinding(Label.TextProperty, "TotalMoney");
            Grid.SetColumn(totalLabel, 2);
            Grid.SetRow(totalLabel, 2);
            itemGrid.Children.Add(totalLabel);

            // The 0.5-unit row makes this a hairline. The -10 side margins stretch it 10 units
            // past each side of its cell.
            var separator = new BoxView
            {
                CornerRadius = new CornerRadius(10),
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(separator, 3);
            Grid.SetColumnSpan(separator, 3);
            itemGrid.Children.Add(separator);

            return itemGrid;
        }

        /// <summary>
        /// Page-level entries take precedence over application-level ones with the same key. The
        /// method returns null when neither dictionary has the key or when there is no current
        /// Application.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

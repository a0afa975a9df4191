/*
 * Builds, in code, the view tree for one expense row: a root grid with a selection checkbox on the
 * left and a card on the right that responds to taps and long presses. Item fields such as type,
 * summary, status, date, amount, currency symbol and the attachment and attendee flags bind to the
 * row's own binding context. Checkbox visibility and the tap and long-press commands instead bind
 * to the ExpenseManagerViewModel found among the ancestors. Colors and a converter are read from
 * application resources, so those keys must exist before the row is built. LoadDataTemplate builds
 * a new Grid on every call, so rows never share controls.
 */
using FFImageLoading;
using GEOS.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using System.Net.NetworkInformation;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using Rg.Plugins.Popup.Extensions;
using DevExpress.XamarinForms.CollectionView;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.CommunityToolkit.Effects;

namespace GEOS.Views.HRM.Expenses
{
  public partial class ExpenseManager : ContentPage
  {        

    private sealed partial class ExpenseItemTemplate
    {
        /// <summary>
        /// Shared by the amount and symbol labels so both always render in one color; the
        /// components are RGBA on the 0–1 scale.
        /// </summary>
        static readonly Color AmountColor = new Color(0, 0.3137255012989044, 0.6235294342041016, 1);

        /// <summary>
        /// A new source is created for each binding. FindAncestorBindingContext walks up the
        /// parents to the first one whose BindingContext is an ExpenseManagerViewModel, so these
        /// bindings read page-level state rather than the expense item.
        /// </summary>
        static RelativeBindingSource ViewModelSource() =>
            new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ExpenseManagerViewModel));

        /// <summary>
        /// The callers cast the result straight to Color or IValueConverter, so a resource of
        /// another type throws InvalidCastException while the row is being built.
        /// </summary>
        static object FindResource(string key) => Application.Current.Resources[key];

        /// <summary>
        /// Builds the row from the outside in. Each child is positioned with Grid attached
        /// properties before it is added to its parent.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // Column 0 auto-sizes to the checkbox. When the checkbox is hidden, the column
            // collapses and the card takes the full width.
            var root = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Selection checkbox, shown while multi-select is active
            var selectCheck = new CheckBox
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-5, 5, -8, 0)
            };
            // IsChecked binds TwoWay by default, so ticking the box writes IsSelected back to the
            // expense item.
            selectCheck.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
            // Visibility follows the view model's LongPressActive flag, so every row's checkbox
            // shows or hides together.
            selectCheck.SetBinding(VisualElement.IsVisibleProperty, new Binding("LongPressActive", source: ViewModelSource()));
            root.Children.Add(selectCheck);

            var itemLayout = new StackLayout();
            Grid.SetColumn(itemLayout, 1);
            // Dims the card to half opacity while it is pressed, as touch feedback.
            TouchEffect.SetPressedOpacity(itemLayout, 0.5);
            // Unlike the tap below, no command parameter is bound for the long press.
            itemLayout.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("LongPressCommand", source: ViewModelSource()));

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ExpenseTapped", source: ViewModelSource()));
            // The path "." passes the row's whole binding context, the expense item itself, to
            // ExpenseTapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            itemLayout.GestureRecognizers.Add(tap);

            // Row 0 holds the header, rows 1 and 2 are fixed at 24 units each, and row 3 is a
            // 0.5-unit separator line. Column 0 is 54 wide to fit the type icon, column 1
            // stretches and column 2 sizes to the details.
            var content = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(0.5) }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(54) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // Header: attendees and status
            var header = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Spans all three content columns but aligns End, so the attendee and status badges
            // sit at the right edge.
            Grid.SetColumnSpan(header, 3);
            Grid.SetRow(header, 0);

            var attendeesBadge = new Grid();
            // Both the count bubble and the attendee icon bind to HaveAttendees, so they appear
            // and disappear together.
            attendeesBadge.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");

            var attendeesCircle = new BoxView
            {
                CornerRadius = 10,
                BackgroundColor = (Color)FindResource("Primary"),
                HeightRequest = 20,
                WidthRequest = 20
            };
            attendeesBadge.Children.Add(attendeesCircle);

            var attendeesLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };
            attendeesLabel.SetBinding(Label.TextProperty, "NumberAttendees");
            attendeesBadge.Children.Add(attendeesLabel);
            header.Children.Add(attendeesBadge);

            // The negative horizontal margins pull the icon toward the count bubble so the two
            // overlap slightly.
            var attendeesIcon = new Image
            {
                Source = "ic_employeeBlue",
                Margin = new Thickness(-7.5, 0, -2.5, 0),
                HeightRequest = 20
            };
            Grid.SetColumn(attendeesIcon, 1);
            attendeesIcon.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");
            header.Children.Add(attendeesIcon);

            var statusBadge = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(statusBadge, 2);

            var statusBackground = new BoxView
            {
                HeightRequest = 15,
                CornerRadius = 7
            };
            // The badge background takes the status color from the item.
            statusBackground.SetBinding(VisualElement.BackgroundColorProperty, "HtmlStatusColor");
            statusBadge.Children.Add(statusBackground);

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
            // Text color comes from the same HtmlStatusColor value through the
            // ColorContrastConverter resource, so the label's color tracks the badge background
            // color.
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("HtmlStatusColor", converter: (IValueConverter)FindResource("ColorContrastConverter")));
            statusBadge.Children.Add(statusLabel);
            header.Children.Add(statusBadge);
            content.Children.Add(header);

            // Expense type icon
            var typeIcon = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 54,
                WidthRequest = 54
            };
            // Spans the two 24-unit rows next to the type and summary labels, in the 54-wide
            // column 0.
            Grid.SetRowSpan(typeIcon, 2);
            Grid.SetRow(typeIcon, 1);
            Grid.SetColumn(typeIcon, 0);

            // A corner radius of 27, half of the 54-unit size, turns the box into a circle behind
            // the image.
            var typeCircle = new BoxView { CornerRadius = 27 };
            typeCircle.SetBinding(VisualElement.BackgroundColorProperty, "HtmlColor");
            typeIcon.Children.Add(typeCircle);

            var typeImage = new Image
            {
                HeightRequest = 46,
                WidthRequest = 46,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            typeImage.SetBinding(Image.SourceProperty, "ImageName");
            typeIcon.Children.Add(typeImage);
            content.Children.Add(typeIcon);

            var typeLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.DimGray,
                FontAttributes = FontAttributes.Bold
            };
            typeLabel.SetBinding(Label.TextProperty, "TypeName");
            Grid.SetRow(typeLabel, 1);
            Grid.SetColumn(typeLabel, 1);
            content.Children.Add(typeLabel);

            var summaryLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.DimGray,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Tail truncation keeps long summaries on one line, ending in an ellipsis, within the
            // fixed 24-unit row.
            summaryLabel.SetBinding(Label.TextProperty, "Summary");
            Grid.SetRow(summaryLabel, 2);
            Grid.SetColumn(summaryLabel, 1);
            content.Children.Add(summaryLabel);

            // Date, attachment, amount and payment
            var details = new Grid
            {
                Margin = new Thickness(0, 0, 5, 0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(24) }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Placed in the auto-width column 2 across content rows 1 and 2. Its own two 24-unit
            // rows mirror those rows, so the date lines up with the type label and the amount
            // lines up with the summary.
            Grid.SetColumn(details, 2);
            Grid.SetRowSpan(details, 2);
            Grid.SetRow(details, 1);

            var dateRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Spans both details columns. The attachment icon sits in the auto column on the right
            // and is shown only when HaveAttach is true.
            Grid.SetColumnSpan(dateRow, 2);
            Grid.SetRow(dateRow, 0);

            var dateLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.DimGray,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            dateLabel.SetBinding(Label.TextProperty, "Date");
            dateRow.Children.Add(dateLabel);

            var attachIcon = new Image
            {
                Source = "ic_attach",
                WidthRequest = 17,
                HeightRequest = 17
            };
            Grid.SetColumn(attachIcon, 1);
            attachIcon.SetBinding(VisualElement.IsVisibleProperty, "HaveAttach");
            dateRow.Children.Add(attachIcon);
            details.Children.Add(dateRow);

            var amountRow = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // The amount and symbol share details row 1, column 0, leaving column 1 for the
            // payment icon.
            Grid.SetRow(amountRow, 1);
            Grid.SetColumn(amountRow, 0);

            var amountLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = AmountColor,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, -4, 0)
            };
            // The -4 right margin set above pulls the amount closer to the currency symbol that
            // follows it.
            amountLabel.SetBinding(Label.TextProperty, "Tot_Amount");
            Grid.SetColumn(amountLabel, 0);
            amountRow.Children.Add(amountLabel);

            var symbolLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = AmountColor
            };
            symbolLabel.SetBinding(Label.TextProperty, "Symbol");
            Grid.SetColumn(symbolLabel, 1);
            amountRow.Children.Add(symbolLabel);
            details.Children.Add(amountRow);

            var paymentIcon = new Image
            {
                WidthRequest = 17,
                HeightRequest = 17
            };
            // The payment icon's image is taken per item from PaymentImage.
            paymentIcon.SetBinding(Image.SourceProperty, "PaymentImage");
            Grid.SetRow(paymentIcon, 1);
            Grid.SetColumn(paymentIcon, 1);
            details.Children.Add(paymentIcon);
            content.Children.Add(details);

            // Separator
            var separator = new BoxView
            {
                CornerRadius = 10,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(-10, 0, -10, 0)
            };
            // The separator occupies the 0.5-unit row and spans all three columns. Its -10
            // horizontal margins extend it past the content grid's 4-unit padding.
            Grid.SetRow(separator, 3);
            Grid.SetColumnSpan(separator, 3);
            content.Children.Add(separator);

            // The content goes inside itemLayout, which carries the tap gesture and touch effect,
            // so those respond anywhere on the card. itemLayout then goes into root column 1.
            itemLayout.Children.Add(content);
            root.Children.Add(itemLayout);
            return root;
        }
    }
  }
}

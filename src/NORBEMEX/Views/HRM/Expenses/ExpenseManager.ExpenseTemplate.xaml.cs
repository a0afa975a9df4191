/*
 * Builds in code the row template for a list of expense items. Each row is a one-row grid of a
 * selection checkbox, a colored type badge with an icon, a details stack and an amounts stack.
 * Every shown value is bound by property name to an ExpenseListITEM, so each row takes its data
 * from whatever item the list sets as that row's binding context. The method only returns the
 * template; the lambda runs each time the list creates a row's views.
 */
namespace NORBEMEX.Views.HRM.Expenses;

using NORBEMEX.Models;
using Xamarin.Forms;

public partial class ExpenseManager : ContentPage
{
    DataTemplate CreateExpenseItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var selectBox = new CheckBox { VerticalOptions = LayoutOptions.Center };
            // IsChecked binds two-way by default, so ticking the box writes back to the item's
            // IsSelected.
            selectBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ExpenseListITEM.IsSelected));

            var attendeesMark = new BoxView { WidthRequest = 4, VerticalOptions = LayoutOptions.Fill };
            // The thin bar and the count label both bind visibility to HaveAttendees, so they show
            // or hide together.
            attendeesMark.SetBinding(IsVisibleProperty, nameof(ExpenseListITEM.HaveAttendees));

            var attendeesLabel = new Label { FontSize = 12 };
            attendeesLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.NumberAttendees));
            attendeesLabel.SetBinding(IsVisibleProperty, nameof(ExpenseListITEM.HaveAttendees));

            var statusFrame = new Frame { Padding = new Thickness(6, 2), HasShadow = false, CornerRadius = 4 };
            // The same HtmlStatusColor drives both the frame border and the status text color, so
            // the two always match.
            statusFrame.SetBinding(Frame.BorderColorProperty, nameof(ExpenseListITEM.HtmlStatusColor));

            var statusLabel = new Label { FontSize = 12 };
            statusLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.StatusName));
            statusLabel.SetBinding(Label.TextColorProperty, nameof(ExpenseListITEM.HtmlStatusColor));
            statusFrame.Content = statusLabel;

            var typeFrame = new Frame { Padding = 4, HasShadow = false, CornerRadius = 4 };
            // The badge background uses the item's HtmlColor, separate from its status color.
            typeFrame.SetBinding(BackgroundColorProperty, nameof(ExpenseListITEM.HtmlColor));

            var typeImage = new Image { WidthRequest = 24, HeightRequest = 24 };
            typeImage.SetBinding(Image.SourceProperty, nameof(ExpenseListITEM.ImageName));
            typeFrame.Content = typeImage;

            var typeLabel = new Label { FontAttributes = FontAttributes.Bold };
            typeLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.TypeName));

            var summaryLabel = new Label { FontSize = 12 };
            summaryLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Summary));

            var dateLabel = new Label { FontSize = 12 };
            dateLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Date));

            var attachImage = new Image { WidthRequest = 16, HeightRequest = 16 };
            // The attachment icon's visibility follows HaveAttach.
            attachImage.SetBinding(IsVisibleProperty, nameof(ExpenseListITEM.HaveAttach));

            var amountLabel = new Label { FontAttributes = FontAttributes.Bold };
            amountLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Tot_Amount));

            var symbolLabel = new Label { FontAttributes = FontAttributes.Bold };
            symbolLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Symbol));

            var paymentImage = new Image { WidthRequest = 20, HeightRequest = 20 };
            paymentImage.SetBinding(Image.SourceProperty, nameof(ExpenseListITEM.PaymentImage));

            // Type name, then summary, then one line holding the date, attachment icon and
            // attendee markers.
            var details = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    typeLabel,
                    summaryLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { dateLabel, attachImage, attendeesMark, attendeesLabel }
                    }
                }
            };

            // End keeps the amount, currency symbol, payment icon and status badge against the
            // row's right side.
            var amounts = new StackLayout
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.End,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { amountLabel, symbolLabel }
                    },
                    paymentImage,
                    statusFrame
                }
            };

            // Three Auto columns size to their content and the single Star column gets the
            // remaining width, so only the details column shrinks or grows with the row.
            var grid = new Grid
            {
                Padding = new Thickness(8, 4),
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Add takes column then row, so every view sits in row 0 in its own column.
            grid.Children.Add(selectBox, 0, 0);
            grid.Children.Add(typeFrame, 1, 0);
            grid.Children.Add(details, 2, 0);
            grid.Children.Add(amounts, 3, 0);

            return grid;
        });
    }
}

/*
 * Builds the row template for an attendance list: each item becomes a two-row grid with a colour
 * strip down the left, the type name and date on the first row, and check-in, check-out and total
 * hours on the second. Every view binds by property name to an AttendanceToDisplay item.
 */
using GEOS.Models.HRM.Attendances;
using GEOS.Resources;
using GEOS.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace GEOS.Views.HRM.Attendances
{
    public partial class PopUpToWatchAppointment : PopupPage
    {
        private DataTemplate CreateAttendanceItemTemplate()
        {
            // The factory runs once for each rendered item, so each item gets its own views rather
            // than sharing one set.
            return new DataTemplate(() =>
            {
                var typeColorBox = new BoxView { WidthRequest = 8 };
                typeColorBox.SetBinding(BoxView.ColorProperty, nameof(AttendanceToDisplay.TypeColor));

                var typeNameLabel = new Label { FontAttributes = FontAttributes.Bold };
                typeNameLabel.SetBinding(Label.TextProperty, nameof(AttendanceToDisplay.TypeName));

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, nameof(AttendanceToDisplay.Date));

                var checkInLabel = new Label();
                checkInLabel.SetBinding(Label.TextProperty, nameof(AttendanceToDisplay.TimeCheckIn));

                var checkOutLabel = new Label();
                checkOutLabel.SetBinding(Label.TextProperty, nameof(AttendanceToDisplay.TimeCheckOut));

                var totalHoursLabel = new Label();
                totalHoursLabel.SetBinding(Label.TextProperty, nameof(AttendanceToDisplay.TotalHours));

                // Column 0 is Auto, so it shrinks to the 8-unit strip, and the other three columns
                // share the remaining width equally.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Children.Add takes the column first and then the row, and the strip spans both
                // rows so it forms one continuous bar.
                grid.Children.Add(typeColorBox, 0, 0);
                Grid.SetRowSpan(typeColorBox, 2);
                grid.Children.Add(typeNameLabel, 1, 0);
                grid.Children.Add(dateLabel, 2, 0);
                // Spanning columns 2 and 3 lets the date use the width that the second row splits
                // between check-out and total hours.
                Grid.SetColumnSpan(dateLabel, 2);
                grid.Children.Add(checkInLabel, 1, 1);
                grid.Children.Add(checkOutLabel, 2, 1);
                grid.Children.Add(totalHoursLabel, 3, 1);

                return grid;
            });
        }
    }
}

/*
 * Builds, in code, the visual tree for one work-log entry: a three-row grid with a round avatar
 * and the employee photo spanning the first two rows, the name and date on the top row, start and
 * stop times with the total on the second row, and a thin separator on the third. Every text and
 * the photo come from bindings on property names, so the controls show whatever object becomes
 * their binding context. Nothing in this method assigns that data itself.
 */
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ViewModel = GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_EditReportPage : ContentPage
    {
        private sealed partial class WorkLogItemTemplate
        {
            /// <summary>
            /// Each call creates a fresh, independent tree with no shared fields, so one instance
            /// per list row is safe to produce. The root Grid is returned typed as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Two 24-unit text rows sit above a 0.5-unit row that only holds the separator
                // hairline. Columns are 48 fixed for the avatar, star for the name and times, and
                // auto on the right, which widens to fit the wider of date and total.
                var root = new Grid
                {
                    Padding = new Thickness(4),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(0.5) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(48) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                // Round background behind the employee photo
                var avatarCircle = new BoxView { CornerRadius = 22 };
                // A dynamic resource lookup keeps the circle tied to the "Primary" key, so it
                // follows later changes to that resource instead of copying its value once.
                avatarCircle.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

                // A CornerRadius of 22 is half of this 44 by 44 size, which makes the box render
                // as a circle centred in the 48-wide first column.
                var avatarGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 44,
                    WidthRequest = 44
                };
                // Spanning both text rows (24 + 24 = 48 units) centres the circle vertically
                // beside the name and the times together.
                Grid.SetRowSpan(avatarGrid, 2);
                avatarGrid.Children.Add(avatarCircle);
                root.Children.Add(avatarGrid);

                // The photo is added after the circle so it draws above it in the same cells. The
                // placeholder image shows until the bound source finishes loading.
                var photo = new CachedImage
                {
                    LoadingPlaceholder = ImageSource.FromFile("ic_userDefault.png"),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 48,
                    WidthRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                photo.SetBinding(CachedImage.SourceProperty, "EmployeePhoto");
                Grid.SetRowSpan(photo, 2);
                root.Children.Add(photo);

                var employeeName = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                employeeName.SetBinding(Label.TextProperty, "EmployeeName");
                // No row is set, so the name stays in row 0, the default.
                Grid.SetColumn(employeeName, 1);
                root.Children.Add(employeeName);

                // Inner columns: a 22-unit play icon, the start time, a 7-unit gap, a 22-unit stop
                // icon, then the end time, each separated by 1 unit of spacing.
                var timesGrid = new Grid
                {
                    ColumnSpacing = 1,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(22) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(7) },
                        new ColumnDefinition { Width = new GridLength(22) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetRow(timesGrid, 1);
                Grid.SetColumn(timesGrid, 1);

                var playIcon = new Image { Source = "ic_playButton.png" };
                Grid.SetColumn(playIcon, 0);
                timesGrid.Children.Add(playIcon);

                var timeIn = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                timeIn.SetBinding(Label.TextProperty, "TimeIn");
                Grid.SetColumn(timeIn, 1);
                timesGrid.Children.Add(timeIn);

                var stopIcon = new Image { Source = "ic_stopButton.png" };
                Grid.SetColumn(stopIcon, 3);
                timesGrid.Children.Add(stopIcon);

                var timeOut = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                timeOut.SetBinding(Label.TextProperty, "TimeOut");
                Grid.SetColumn(timeOut, 4);
                timesGrid.Children.Add(timeOut);

                root.Children.Add(timesGrid);

                var date = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray,
                    HorizontalOptions = LayoutOptions.End
                };
                // The date sits top-right and is end-aligned within the auto-sized column.
                date.SetBinding(Label.TextProperty, "DateToDisplay");
                Grid.SetColumn(date, 2);
                root.Children.Add(date);

                var totalTime = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#00509F"),
                    HorizontalOptions = LayoutOptions.End
                };
                totalTime.SetBinding(Label.TextProperty, "TotalTime");
                // The total shares the right column with the date, one row lower.
                Grid.SetRow(totalTime, 1);
                Grid.SetColumn(totalTime, 2);
                root.Children.Add(totalTime);

                // Separator line below the entry
                var separator = new BoxView
                {
                    CornerRadius = 10,
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                // The 0.5-unit row height makes the separator a hairline. Its -10 side margins
                // extend it 10 units beyond the grid's bounds on each side, past the 4-unit
                // padding.
                Grid.SetRow(separator, 2);
                Grid.SetColumnSpan(separator, 3);
                root.Children.Add(separator);

                return root;
            }
        }
    }
}

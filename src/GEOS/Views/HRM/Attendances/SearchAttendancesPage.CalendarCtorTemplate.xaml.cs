/*
 * Builds the attendance search page and the visual for each attendance row. The constructor hands
 * the view model an employee sync helper, an HR profile key and the key of the "HRM_Calendar"
 * folder module, which is found under the "HRM" module key. Each time the page appears, it loads
 * the calendar for the current month and runs the view model's upload command. The nested
 * AttendanceTemplate builds one row in code: a status header, a type icon and name, check-in and
 * check-out times, the date, total hours and a separator, all bound to the row's item. A tap on a
 * row sends that item to the page view model's AttendanceTapped command, and converters are looked
 * up in the page's resources first, then in the application's.
 */
using GEOS.Services;
using GEOS.ViewModels.HRM.Attendances;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAttendancesPage : ContentPage
    {
        public SearchAttendancesPage()
        {
            // Loads the XAML part first, so the BindingContext set below is the last one assigned.
            InitializeComponent();

            var syncDataHelper = EmployeeService.GetEmployeeSyncDataHelper();

            var humanResourceProfileKey = HumanResourceProfileService.GetProfileKey();

            var folderModuleHRMKey = FolderModuleKeyService.GetFolderModuleKeyByModuleName("HRM");

            // The calendar key is resolved beneath the HRM module key, so the lookup above must
            // run first.
            var folderModuleCalendarKey = FolderModuleKeyService.GetFolderModuleKeyByFolderModuleKey(folderModuleHRMKey, "HRM_Calendar");

            // OnAppearing casts BindingContext back to this type, so anything that replaces the
            // BindingContext must keep it a SearchAttendancesViewModel.
            BindingContext = new SearchAttendancesViewModel(syncDataHelper, humanResourceProfileKey, folderModuleCalendarKey);
        }
        protected override void OnAppearing()
        {
            // Runs the base behaviour before the data load, so the load happens on every
            // appearance, not only the first.
            base.OnAppearing();
            
            //Get the current month and current year
            var selectedDay = DateTime.Now;

            // Month is 1 to 12 from the device's local clock, for example 3 in March.
            int month = selectedDay.Month;
            int year = selectedDay.Year;

            //Get the View Model
            var viewModel = (BindingContext as SearchAttendancesViewModel);

            //Upload the current month
            viewModel.UploadCalendarByMonth(month, year);


            //Upload the current month dataa
            viewModel.UploadDataCommand.Execute(null);
        }

        private sealed partial class AttendanceTemplate
        {
            /// <summary>
            /// Used only by FindConverter to reach the page's resources; a null page is tolerated
            /// there.
            /// </summary>
            private readonly SearchAttendancesPage page;

            internal AttendanceTemplate(SearchAttendancesPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Returns a new grid on every call, so no view is shared between rows; only the
            /// bindings tie it to the item in its BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var attendanceGrid = new Grid { Padding = new Thickness(4) };
                // Rows are an auto-sized header, two 24-unit content rows and a half-unit
                // separator row.
                attendanceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                attendanceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                attendanceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                attendanceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });
                // Columns are a fixed 54-unit icon column, a star column that takes the leftover
                // width, and an auto column sized to the widest of date and total hours.
                attendanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(54) });
                attendanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                attendanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                //Tapping the attendance passes it to the view model
                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Binding to "." passes the row's whole binding context, the attendance item, as
                // the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The row's own context is the item, so the command comes from the first ancestor
                // whose BindingContext is a SearchAttendancesViewModel; this resolves only once
                // the row is inside the page's visual tree.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AttendanceTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SearchAttendancesViewModel))));
                attendanceGrid.GestureRecognizers.Add(tapGesture);

                //Header with the manual registration mark and the status
                var headerGrid = new Grid { HorizontalOptions = LayoutOptions.End };
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Left in row 0 by default and spread across all three columns; HorizontalOptions
                // End pushes the pencil and status to the right edge.
                Grid.SetColumnSpan(headerGrid, 3);

                var manualImage = new Image { Source = "ic_editPencilBlue.png", HeightRequest = 15 };
                // The pencil appears only for items whose IsRegisteredManually is true.
                manualImage.SetBinding(VisualElement.IsVisibleProperty, "IsRegisteredManually");
                headerGrid.Children.Add(manualImage);

                var statusGrid = new Grid();
                // Puts the status in the second header column, to the right of the pencil.
                Grid.SetColumn(statusGrid, 1);

                // A radius of 7 on a 15-unit height rounds the ends into a pill behind the status
                // text.
                var statusBox = new BoxView { HeightRequest = 15, CornerRadius = new CornerRadius(7) };
                statusBox.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");
                statusGrid.Children.Add(statusBox);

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
                // The text colour comes from the same StatusColor as the pill, passed through the
                // converter; if FindConverter returns null, the binding applies no conversion.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor", converter: FindConverter("ColorContrastConverter")));
                statusGrid.Children.Add(statusLabel);

                headerGrid.Children.Add(statusGrid);
                attendanceGrid.Children.Add(headerGrid);

                //Attendance type icon
                var typeGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 54,
                    WidthRequest = 54
                };
                // The icon starts in row 1 and spans rows 1 and 2, so it sits beside both the type
                // name and the times.
                Grid.SetRowSpan(typeGrid, 2);
                Grid.SetRow(typeGrid, 1);
                Grid.SetColumn(typeGrid, 0);

                // A radius of 27 is half of the 54-unit cell, which makes the coloured background
                // a circle behind the 46-unit image.
                var typeBox = new BoxView { CornerRadius = new CornerRadius(27) };
                typeBox.SetBinding(VisualElement.BackgroundColorProperty, "TypeColor");
                typeGrid.Children.Add(typeBox);

                var typeImage = new Image
                {
                    Source = "hrm_attendance.png",
                    HeightRequest = 46,
                    WidthRequest = 46,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                typeGrid.Children.Add(typeImage);

                attendanceGrid.Children.Add(typeGrid);

                var typeLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                typeLabel.SetBinding(Label.TextProperty, "TypeName");
                // The type name fills the middle star column of row 1 and is cut with an ellipsis
                // when it is too long.
                Grid.SetColumn(typeLabel, 1);
                Grid.SetRow(typeLabel, 1);
                attendanceGrid.Children.Add(typeLabel);

                //Check in and check out times
                var timesGrid = new Grid { ColumnSpacing = 1 };
                // Five columns: a 22-unit check-in icon, its time, a 7-unit gap, a 22-unit
                // check-out icon and its time.
                timesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
                timesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                timesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7) });
                timesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
                timesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetRow(timesGrid, 2);
                Grid.SetColumn(timesGrid, 1);

                var checkInImage = new Image { Source = "ic_attIn" };
                Grid.SetColumn(checkInImage, 0);
                timesGrid.Children.Add(checkInImage);

                var checkInLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                checkInLabel.SetBinding(Label.TextProperty, "TimeCheckIn");
                Grid.SetColumn(checkInLabel, 1);
                timesGrid.Children.Add(checkInLabel);

                var checkOutImage = new Image { Source = "ic_attOut" };
                // Column 3 skips the 7-unit gap column, so the two time pairs stay apart.
                Grid.SetColumn(checkOutImage, 3);
                timesGrid.Children.Add(checkOutImage);

                var checkOutLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                checkOutLabel.SetBinding(Label.TextProperty, "TimeCheckOut");
                Grid.SetColumn(checkOutLabel, 4);
                timesGrid.Children.Add(checkOutLabel);

                attendanceGrid.Children.Add(timesGrid);

                var dateLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray,
                    HorizontalOptions = LayoutOptions.End
                };
                dateLabel.SetBinding(Label.TextProperty, "Date");
                // Date and, below it, total hours share the right auto column, row 1 and row 2,
                // and are aligned to its end.
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 2);
                attendanceGrid.Children.Add(dateLabel);

                var totalHoursLabel = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#00509F"),
                    HorizontalOptions = LayoutOptions.End
                };
                totalHoursLabel.SetBinding(Label.TextProperty, "TotalHours");
                Grid.SetRow(totalHoursLabel, 2);
                Grid.SetColumn(totalHoursLabel, 2);
                attendanceGrid.Children.Add(totalHoursLabel);

                //Separator line
                var separator = new BoxView
                {
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                // The separator takes the half-unit last row across all columns, and its -10 side
                // margins stretch it beyond the grid's 4-unit padding.
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);
                attendanceGrid.Children.Add(separator);

                return attendanceGrid;
            }

            /// <summary>
            /// Looks in the page's resources first and then in the application's, so a page-level
            /// key hides an application-level one; a resource found under the key that is not an
            /// IValueConverter yields null.
            /// </summary>
            private IValueConverter FindConverter(string key)
            {
                object value;

                if (page != null && page.Resources.TryGetValue(key, out value))
                    return value as IValueConverter;

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value as IValueConverter;

                // Also reached when the key exists in neither dictionary or there is no current
                // application.
                return null;
            }
        }
    }
}

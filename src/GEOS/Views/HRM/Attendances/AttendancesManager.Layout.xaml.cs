/*
 * Builds the attendances page's layout in code, binding each control by name to properties of the
 * page's binding context, named after AttandancesManagerViewModel. The scheduler data source gets
 * the page's BindingContext through an explicit binding, and CreateDatePicker builds both date
 * pickers.
 */
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models.HRM.Attendances;
using GEOS.ViewModels.HRM.Attendances;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    public partial class AttendancesManager : ContentPage
    {
        private void InitializeComponent()
        {
            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.IsImpersonate));
            impersonateLabel.SetBinding(Label.TextProperty, nameof(AttandancesManagerViewModel.ImpersonateUser));

            var childPicker = new Picker();
            var childSection = new StackLayout { Children = { childPicker } };
            childSection.SetBinding(VisualElement.IsEnabledProperty, nameof(AttandancesManagerViewModel.IsReady));
            childPicker.SetBinding(Picker.ItemsSourceProperty, nameof(AttandancesManagerViewModel.ChildsList));
            childSection.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.IsChildSectionVisible));
            childPicker.SetBinding(Picker.SelectedItemProperty, nameof(AttandancesManagerViewModel.ChildSelected));

            var startDatePicker = CreateDatePicker(nameof(AttandancesManagerViewModel.StartDate));
            var endDatePicker = CreateDatePicker(nameof(AttandancesManagerViewModel.EndDate));

            var expectedTimeLabel = new Label();
            expectedTimeLabel.SetBinding(Label.TextProperty, nameof(AttandancesManagerViewModel.ExpectedTime));
            var recordedTimeLabel = new Label();
            recordedTimeLabel.SetBinding(Label.TextProperty, nameof(AttandancesManagerViewModel.RecordedTime));
            var balanceTimeLabel = new Label();
            balanceTimeLabel.SetBinding(Label.TextProperty, nameof(AttandancesManagerViewModel.BalanceTime));
            balanceTimeLabel.SetBinding(Label.TextColorProperty, nameof(AttandancesManagerViewModel.BalanceTimeColor));

            var dataSource = new SchedulerDataSource();
            dataSource.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindingContext), source: this));
            calendar_view = new MonthView { DataStorage = new SchedulerDataStorage { DataSource = dataSource } };
            var calendarSection = new StackLayout { Children = { calendar_view } };
            calendarSection.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.HaveAttendances));
            dataSource.SetBinding(SchedulerDataSource.AppointmentsSourceProperty, nameof(AttandancesManagerViewModel.AttendanceAppointments));
            dataSource.SetBinding(SchedulerDataSource.AppointmentLabelsSourceProperty, nameof(AttandancesManagerViewModel.AppointmentTypes));

            var selectAllCheckBox = new CheckBox();
            var selectAllRow = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { selectAllCheckBox } };
            selectAllRow.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.LongPressActive));
            selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(AttandancesManagerViewModel.SelectAll));

            list_view = new StackLayout();
            list_view.SetBinding(BindableLayout.ItemsSourceProperty, nameof(AttandancesManagerViewModel.AttendanceToDisplay));

            var noAttendancesLabel = new Label();
            noAttendancesLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.NoAttendances));

            var countLabel = new Label();
            var newAttendanceButton = new Button();
            var cancelButton = new Button();
            var footer = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { countLabel, newAttendanceButton, cancelButton } };
            footer.SetBinding(VisualElement.IsEnabledProperty, nameof(AttandancesManagerViewModel.IsReady));
            countLabel.SetBinding(Label.TextProperty, nameof(AttandancesManagerViewModel.AttendancesCount));
            countLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.HaveAttendances));
            newAttendanceButton.SetBinding(Button.CommandProperty, nameof(AttandancesManagerViewModel.NewAttendance));
            newAttendanceButton.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.BtnVisible));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(AttandancesManagerViewModel.LongPressActive));
            cancelButton.SetBinding(Button.CommandProperty, nameof(AttandancesManagerViewModel.CancelCommand));

            Content = new StackLayout
            {
                Children =
                {
                    impersonateLabel,
                    childSection,
                    startDatePicker,
                    endDatePicker,
                    expectedTimeLabel,
                    recordedTimeLabel,
                    balanceTimeLabel,
                    calendarSection,
                    selectAllRow,
                    new ScrollView { Content = list_view },
                    noAttendancesLabel,
                    footer
                }
            };
        }

        private static DatePicker CreateDatePicker(string datePath)
        {
            var picker = new DatePicker();
            picker.SetBinding(DatePicker.FormatProperty, nameof(AttandancesManagerViewModel.FormatDate));
            picker.SetBinding(DatePicker.DateProperty, datePath);
            // Text turns red while ErrorDates is true and reverts when it becomes false.
            var errorTrigger = new DataTrigger(typeof(DatePicker))
            {
                Binding = new Binding(nameof(AttandancesManagerViewModel.ErrorDates)),
                Value = true
            };
            errorTrigger.Setters.Add(new Setter { Property = DatePicker.TextColorProperty, Value = Color.Red });
            picker.Triggers.Add(errorTrigger);
            return picker;
        }
    }
}

/*
 * Builds the attendance-entry page entirely in code: an impersonation label, a form of shift,
 * date, time, work-type and location controls, and a save button, stacked inside a scroll view.
 * Every control gets its values, error flags, visibility and commands through bindings by property
 * name on AddAttendanceViewModel, so the page itself holds no logic. The bindings resolve against
 * whatever BindingContext the page is given; this class sets none. Two-way bindings send the
 * user's picks back to the view model, and the other bindings only feed state into the controls.
 */
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;
using NORBEMEX.Services;
using NORBEMEX.ViewModels.HRM.Attendances;

namespace NORBEMEX.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAttendance : ContentPage
    {
        public AddAttendance ()
        {
            // Calls the private method below, which builds the whole visual tree in code.
            InitializeComponent ();
        }

        private void InitializeComponent ()
        {
            var impersonateLabel = new Label ();
            // The label is shown only while IsImpersonate is true, and its text comes from
            // ImpersonateUser.
            impersonateLabel.SetBinding (VisualElement.IsVisibleProperty, nameof (AddAttendanceViewModel.IsImpersonate));
            impersonateLabel.SetBinding (Label.TextProperty, nameof (AddAttendanceViewModel.ImpersonateUser));

            var formLayout = new StackLayout ();
            // The whole form stays hidden until IsReady is true, and the save button's enabled
            // state uses the same flag.
            formLayout.SetBinding (VisualElement.IsVisibleProperty, nameof (AddAttendanceViewModel.IsReady));

            var shiftBox = new ComboBoxEdit ();
            shiftBox.SetBinding (ComboBoxEdit.ItemsSourceProperty, nameof (AddAttendanceViewModel.UserShifts));
            shiftBox.SetBinding (ComboBoxEdit.HasErrorProperty, nameof (AddAttendanceViewModel.Error_NoShift));
            // The binding is explicitly TwoWay so that a shift picked here is written back to
            // SelectedShift.
            shiftBox.SetBinding (ComboBoxEdit.SelectedItemProperty, nameof (AddAttendanceViewModel.SelectedShift), BindingMode.TwoWay);
            // ShiftBoxDropDownEnable can lock the picker even while it is visible and filled.
            shiftBox.SetBinding (VisualElement.IsEnabledProperty, nameof (AddAttendanceViewModel.ShiftBoxDropDownEnable));

            var dateInEdit = new DateEdit ();
            dateInEdit.SetBinding (DateEdit.DateProperty, nameof (AddAttendanceViewModel.DateIn), BindingMode.TwoWay);
            dateInEdit.SetBinding (DateEdit.DisplayFormatProperty, nameof (AddAttendanceViewModel.FormatDate));
            // Both date editors bind to the same ErrorDates flag, so one error marks both the in
            // and out dates.
            dateInEdit.SetBinding (DateEdit.HasErrorProperty, nameof (AddAttendanceViewModel.ErrorDates));

            var hourInEdit = new TimeEdit ();
            hourInEdit.SetBinding (TimeEdit.TimeProperty, nameof (AddAttendanceViewModel.HourIn), BindingMode.TwoWay);
            // The in and out time editors likewise share the single ErrorHours flag.
            hourInEdit.SetBinding (TimeEdit.HasErrorProperty, nameof (AddAttendanceViewModel.ErrorHours));

            var dateOutEdit = new DateEdit ();
            dateOutEdit.SetBinding (DateEdit.DateProperty, nameof (AddAttendanceViewModel.DateOut), BindingMode.TwoWay);
            dateOutEdit.SetBinding (DateEdit.DisplayFormatProperty, nameof (AddAttendanceViewModel.FormatDate));
            dateOutEdit.SetBinding (DateEdit.HasErrorProperty, nameof (AddAttendanceViewModel.ErrorDates));

            var hourOutEdit = new TimeEdit ();
            hourOutEdit.SetBinding (TimeEdit.TimeProperty, nameof (AddAttendanceViewModel.HourOut), BindingMode.TwoWay);
            hourOutEdit.SetBinding (TimeEdit.HasErrorProperty, nameof (AddAttendanceViewModel.ErrorHours));

            var workTypeBox = new ComboBoxEdit ();
            workTypeBox.SetBinding (ComboBoxEdit.ItemsSourceProperty, nameof (AddAttendanceViewModel.WorkTypesList));
            workTypeBox.SetBinding (ComboBoxEdit.HasErrorProperty, nameof (AddAttendanceViewModel.Error_NoType));
            workTypeBox.SetBinding (ComboBoxEdit.SelectedItemProperty, nameof (AddAttendanceViewModel.WorkTypeSelected), BindingMode.TwoWay);

            var locationSwitch = new Switch ();
            // The switch only writes SwitcherLocation. The map button and coordinate labels follow
            // the separate LocationVisible property, so any link between the switch and what is
            // shown rests with the view model.
            locationSwitch.SetBinding (Switch.IsToggledProperty, nameof (AddAttendanceViewModel.SwitcherLocation), BindingMode.TwoWay);

            var mapButton = new Button ();
            mapButton.SetBinding (VisualElement.IsVisibleProperty, nameof (AddAttendanceViewModel.LocationVisible));
            // Tapping runs the view model's OpenMap command.
            mapButton.SetBinding (Button.CommandProperty, nameof (AddAttendanceViewModel.OpenMap));

            var latitudeLabel = new Label ();
            latitudeLabel.SetBinding (VisualElement.IsVisibleProperty, nameof (AddAttendanceViewModel.LocationVisible));
            latitudeLabel.SetBinding (Label.TextProperty, nameof (AddAttendanceViewModel.Latitude));

            var longitudeLabel = new Label ();
            longitudeLabel.SetBinding (Label.TextProperty, nameof (AddAttendanceViewModel.Longitude));
            longitudeLabel.SetBinding (VisualElement.IsVisibleProperty, nameof (AddAttendanceViewModel.LocationVisible));

            var saveButton = new Button ();
            saveButton.SetBinding (VisualElement.IsEnabledProperty, nameof (AddAttendanceViewModel.IsReady));
            // Tapping runs the SaveButton command, and only while IsReady enables the button.
            saveButton.SetBinding (Button.CommandProperty, nameof (AddAttendanceViewModel.SaveButton));

            // The order of these adds is the top-to-bottom order of the controls on screen.
            formLayout.Children.Add (shiftBox);
            formLayout.Children.Add (dateInEdit);
            formLayout.Children.Add (hourInEdit);
            formLayout.Children.Add (dateOutEdit);
            formLayout.Children.Add (hourOutEdit);
            formLayout.Children.Add (workTypeBox);
            formLayout.Children.Add (locationSwitch);
            formLayout.Children.Add (mapButton);
            formLayout.Children.Add (latitudeLabel);
            formLayout.Children.Add (longitudeLabel);

            var rootLayout = new StackLayout ();
            rootLayout.Children.Add (impersonateLabel);
            rootLayout.Children.Add (formLayout);
            // The save button sits outside formLayout. While IsReady is false, the form is hidden
            // but the button still shows, disabled.
            rootLayout.Children.Add (saveButton);

            // Wrapping the stack in a ScrollView lets the tall form scroll when it does not fit
            // the screen.
            Content = new ScrollView { Content = rootLayout };
        }
    }
}

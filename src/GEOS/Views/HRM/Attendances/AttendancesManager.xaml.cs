/*
 * Code-behind for an attendance page that shows either a scheduler calendar or a list, leaving the
 * data and calendar taps to its view model. The switch handler flips between the two views, or
 * sends attendances instead while the view model reports a long press.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Scheduler;
using FFImageLoading.Forms;
using GEOS.ViewModels.HRM.Attendances;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttendancesManager : ContentPage
    {
        private AttandancesManagerViewModel _vm;
        public AttendancesManager()
        {
			InitializeComponent();
            calendar_view.FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            calendar_view.Start = DateTime.Today;
            // The field keeps the view model so that OnAppearing and the handlers reach the same
            // instance the bindings use.
            BindingContext = _vm = new AttandancesManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private async void Switch_View(object sender, EventArgs e)
        {
            if(!_vm.LongPressActive)
            {
                if (calendar_view.IsVisible)
                {
                    await Flip(calendar_view, list_view);
                }
                else
                {
                    await Flip(list_view, calendar_view);
                }
            }
            else
            {
                _vm.PerformSendAttendances();
            }
        }

        async Task Flip(VisualElement from, VisualElement to)
        {
            await from.RotateYTo(-90, 300, Easing.SpringIn);

            // Starting the incoming view at 90 degrees, edge-on, lets it turn to 0 so the two
            // halves read as one flip; visibility swaps while both views are edge-on.
            to.RotationY = 90;
            to.IsVisible = true;
            from.IsVisible = false;
            await to.RotateYTo(0, 300, Easing.SpringOut);
        }

        private void calendar_view_Tap(object sender, SchedulerGestureEventArgs e)
        {
           _vm.Calendar_view_Tap(sender, e);
        }
    }
}

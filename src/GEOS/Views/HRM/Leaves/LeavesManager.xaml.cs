/*
 * Hosts a leaves page with a calendar and a list, toggles between them with a flip animation, and
 * passes data and actions to its view model. The constructor starts the calendar at today, using
 * the current culture's first weekday, then binds the view model. OnAppearing forwards to the view
 * model. While the view model reports a long press, the switch handler sends leaves to report
 * instead of flipping.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Services;
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeavesManager : ContentPage
    {
        private readonly LeavesManagerViewModel _vm;
        public LeavesManager()
        {
            InitializeComponent();

            calendar_view.FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            calendar_view.Start = DateTime.Today;

            _vm = new LeavesManagerViewModel();

            BindingContext = _vm;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }

        private async void Switch_View(object sender, EventArgs e)
        {
            if (!_vm.LongPressActive)
            {
                // Whichever of the two views is visible becomes the one flipped away.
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
                _vm.PerformSendLeavesToReport();
            }
        }

        /// <summary>
        /// The source turns edge-on at -90 degrees, visibility swaps while neither face shows, then
        /// the target turns from 90 to 0, giving two 300 ms halves.
        /// </summary>
        async Task Flip(VisualElement from, VisualElement to)
        {
            await from.RotateYTo(-90, 300, Easing.SpringIn);
            to.RotationY = 90;
            to.IsVisible = true;
            from.IsVisible = false;
            await to.RotateYTo(0, 300, Easing.SpringOut);
        }

        private void calendar_view_Tap(object sender, SchedulerGestureEventArgs e)
        {
            
        }
    }
}

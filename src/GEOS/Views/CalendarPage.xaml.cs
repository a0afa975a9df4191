/*
 * Code-behind for a page hosting a DevExpress scheduler; it creates the view model, sets the week
 * start from the user's culture and forwards month-view taps unchanged to the view model.
 */
using DevExpress.XamarinForms.Scheduler;
using GEOS.ViewModels;
using System.Globalization;
using System.Windows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPage : ContentPage
    {
        CalendarPageViewModel _vm;

        public CalendarPage()
        {
            InitializeComponent();
            // The week start follows the current culture, so en-US shows Sunday first and de-DE
            // shows Monday first.
            calendar.FirstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Keeping the instance in _vm lets MonthView_Tap call it directly without casting
            // BindingContext.
            BindingContext = _vm = new CalendarPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void MonthView_Tap(object sender, SchedulerGestureEventArgs e)
        {
            _vm.MonthView_Tap(sender, e);
        }
    }
}

/*
 * Shows the attendance request screen: the constructor creates its view model and binds the page
 * to it, and every time the page appears it calls that view model's OnAppearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.ViewModels.HRM.Attendances;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendAttendancesRequestPage : ContentPage
    {
        SendAttendancesRequestViewModel _vm;
        public SendAttendancesRequestPage()
        {
            InitializeComponent();
            // Keeping the same instance in _vm lets OnAppearing reach it without casting
            // BindingContext.
            BindingContext = _vm = new SendAttendancesRequestViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

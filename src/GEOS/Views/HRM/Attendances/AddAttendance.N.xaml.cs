/*
 * Page that builds its attendance view model once as binding context and passes every appearance
 * on to it.
 */
using GEOS.ViewModels.HRM.Attendances;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAttendance : ContentPage
    {
        private AddAttendanceViewModel _vm;

        public AddAttendance()
        {
            InitializeComponent();
            // Stored in the field so appearance calls reach the bound instance.
            BindingContext = _vm = new AddAttendanceViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

/*
 * Page that builds its own view model as binding context and hands each page-appearing event on to
 * it.
 */
using GEOS.ViewModels.HRM.Attendances;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.CodeDom.Compiler;
using GEOS.Models.HRM;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAttendance : ContentPage
    {
        EditAttendanceViewModel _vm;
        public EditAttendance()
        {
            InitializeComponent();
            // Keeping the view model in _vm lets OnAppearing reach it after creation.
            BindingContext = _vm = new EditAttendanceViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs every time the page is shown, not only once.
            _vm.OnAppearing();
        }
    }
}

/*
 * A Xamarin.Forms page that creates its own view model as binding context and passes each
 * appearance of the page on to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.HRM.Leaves;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLeave : ContentPage
    {
        private AddLeaveViewModel _vm;

        public AddLeave()
        {
            InitializeComponent();
            // The same instance is kept in _vm, so OnAppearing reaches it without casting
            // BindingContext.
            BindingContext = _vm = new AddLeaveViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }

    }
}

/*
 * Binds the page to a view model it creates itself and forwards each appearance of the page to
 * that view model.
 */
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class EditLeave : ContentPage
	{
        EditLeaveViewModel _vm;
		public EditLeave ()
		{
			InitializeComponent ();
            // The field and BindingContext hold the same instance, so OnAppearing reaches the
            // object the bindings use.
            BindingContext = _vm = new EditLeaveViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

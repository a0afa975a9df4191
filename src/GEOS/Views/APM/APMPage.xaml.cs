/*
 * Builds its own view model as the binding source and passes each appearance of the page on to it.
 */
using GEOS.ViewModels.APM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.APM
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class APMPage : ContentPage
	{
		APMPageViewModel _vm;
		
		public APMPage ()
		{
			InitializeComponent ();

			// Also kept in _vm, so OnAppearing reaches this instance without casting
			// BindingContext.
			BindingContext = _vm = new APMPageViewModel();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
	}
}

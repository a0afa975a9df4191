/*
 * A Xamarin.Forms page that creates its own view model, binds it, and passes each appearance of
 * the page on to it.
 */
using GEOS.ViewModels.CRM.CarOEM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.CarOEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarOEMManager : ContentPage
    {
        CarOEMManagerViewModel _vm;

        public CarOEMManager()
        {
            InitializeComponent();
            // The field and the binding context share one instance, so later calls reach the bound
            // model.
            BindingContext = _vm = new CarOEMManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

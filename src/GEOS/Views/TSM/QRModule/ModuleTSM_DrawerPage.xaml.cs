/*
 * Builds one view model in the constructor, binds the page to it, and passes each appearance of
 * the page to that view model's asynchronous OnAppearing.
 */
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModuleTSM_DrawerPage : ContentPage
    {
        ModuleTSM_DrawerViewModel _vm;

        public ModuleTSM_DrawerPage()
        {
            InitializeComponent();
            BindingContext = _vm = new ModuleTSM_DrawerViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs every time the page appears, not only the first time, always against the same
            // view model instance.
            await _vm.OnAppearing();
        }
    }
}

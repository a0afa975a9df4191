/*
 * Content page that builds its own view model as binding context and passes each appearance on to
 * it.
 */
using GEOS.ViewModels.SRM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SRMpage : ContentPage
    {
        private readonly SRMpageViewModel _vm;

        public SRMpage()
        {
            InitializeComponent();
            // Also keeps the instance in _vm, so OnAppearing reaches it without casting
            // BindingContext.
            BindingContext = _vm = new SRMpageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

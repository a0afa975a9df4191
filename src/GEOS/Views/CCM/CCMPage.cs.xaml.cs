/*
 * Builds the page, makes a new view model its binding context, and passes each appearance event on
 * to that view model.
 */
using GEOS.ViewModels.CCM;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CCMPage : ContentPage
    {
        private CCMPageViewModel _vm;

        public CCMPage()
        {
            InitializeComponent();

            // Keeping the instance in _vm lets OnAppearing call it without casting BindingContext.
            this.BindingContext = _vm = new CCMPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

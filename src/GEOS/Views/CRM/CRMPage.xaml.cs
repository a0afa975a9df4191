/*
 * Shows the CRM screen, binding it to one view model created with the page and telling that model
 * each time the page appears.
 */
using GEOS.ViewModels.CRM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CRMPage : ContentPage
    {
        CRMPageViewModel _vm;

        public CRMPage()
        {
            InitializeComponent();
            // The field and the binding context hold the same instance.
            BindingContext = _vm = new CRMPageViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

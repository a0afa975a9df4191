/*
 * Xamarin.Forms page that creates its own view model, binds it as the binding context, and passes
 * each page appearance on to that view model.
 */
using GEOS.ViewModels.HRM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HRMpage : ContentPage
    {
        HRMpageViewModel _viewModel;

        public HRMpage()
        {
            InitializeComponent();
            // The instance is also kept in a field, so OnAppearing calls the same view model the
            // page is bound to.
            BindingContext = _viewModel= new HRMpageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}

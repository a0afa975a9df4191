/*
 * Builds one view model when the page is created, binds it as the page's data context, and passes
 * each appearance of the page on to that view model.
 */
using GEOS.Services;
using GEOS.ViewModels.TSM.Reports;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_ReportsManager : ContentPage
    {
        TSM_ReportsManagerViewModel _vm;
        public TSM_ReportsManager()
        {
            InitializeComponent();

            // Keeping the same instance in _vm lets OnAppearing call the bound view model without
            // casting BindingContext.
            BindingContext = _vm = new TSM_ReportsManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
    }
}

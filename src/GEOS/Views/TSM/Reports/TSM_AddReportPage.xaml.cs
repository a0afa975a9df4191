/*
 * Code-behind for a compiled XAML page that creates its view model, binds to it, and passes each
 * appearance of the page on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.Reports;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_AddReportPage : ContentPage
    {
        TSM_AddReportViewModel _vm;
        public TSM_AddReportPage()
        {
            InitializeComponent();

            // Kept in _vm as well, so OnAppearing can call the view model without casting
            // BindingContext.
            BindingContext = _vm = new TSM_AddReportViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

    }
}

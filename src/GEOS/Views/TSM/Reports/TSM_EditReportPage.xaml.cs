/*
 * Shows a report-editing page whose XAML binds to a view model created once with the page, and
 * passes each appearance of the page on to that model.
 */
using GEOS.ViewModels.TSM.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_EditReportPage : ContentPage
    {
        TSM_EditReportViewModel _vm;
        public TSM_EditReportPage()
        {
            InitializeComponent();
            // The model is also kept in _vm so that OnAppearing can call it without casting
            // BindingContext.
            BindingContext = _vm = new TSM_EditReportViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs every time the page appears, not only the first time, and always after the
            // base handler.
            _vm.OnAppearing();
        }
    }
}

/*
 * Page that creates its own view model, binds to it, and passes each appearance to that view
 * model's OnAppearing.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsManager : ContentPage
    {
        ReportsManagerViewModel _vm;
        public ReportsManager()
        {
            InitializeComponent();
            // Keeping the instance in _vm lets OnAppearing reach the bound view model without
            // casting BindingContext.
            BindingContext = _vm = new ReportsManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

/*
 * Page for adding an expense report; it creates its own view model as binding context and hands
 * appearance and back presses to it.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddReport : ContentPage
	{
        AddReportViewModel _vm;
        public AddReport()
        {
            // InitializeComponent builds the XAML tree; named elements stay null until then.
            InitializeComponent();
            BindingContext = _vm = new AddReportViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            _vm.PerformBackButtonPressed();
            // Returning true keeps Xamarin.Forms from popping the page, so leaving it is up to the
            // view model.
            return true;
        }
	}
}

/*
 * Shows a popup page bound to the given expense report view model, sized to most of the current
 * main page's height.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GEOS.Views.HRM.Expenses.Reports {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport_PopupExpensesByCategoryCharts : Rg.Plugins.Popup.Pages.PopupPage {
        public EditReport_PopupExpensesByCategoryCharts(EditReportViewModel _vm) {
            InitializeComponent();
            BindingContext = _vm;
            // Sized once at construction: a main page 1000 units tall gives the popup 850.
            popup.HeightRequest = Application.Current.MainPage.Height * 0.85;
        }
    }
}

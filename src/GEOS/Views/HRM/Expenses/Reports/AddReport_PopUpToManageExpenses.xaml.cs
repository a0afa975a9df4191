/*
 * Shows a popup page whose bindings resolve against the given report view model, with its inner
 * popup element sized from the main page height.
 */
using GEOS.ViewModels.HRM.Expenses;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddReport_PopUpToManageExpenses : PopupPage
    {
        public AddReport_PopUpToManageExpenses(AddReportViewModel _vm)
        {
            InitializeComponent();
            BindingContext = _vm;
            // Computed once at construction as 85% of the main page height, so a page 800 units
            // tall gives 680.
            popup.HeightRequest = (Application.Current.MainPage.Height * 0.85);
        }
    }
}

/*
 * Shows a popup for managing a report's expenses, bound to the given EditReportViewModel and sized
 * against the main page's height.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Services;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport_PopUpToManageExpenses : PopupPage
    {
        public EditReport_PopUpToManageExpenses(EditReportViewModel _vm)
        {
            InitializeComponent();

            BindingContext = _vm;
            // A main page 800 units tall gives a popup height of 680.
            popup.HeightRequest = Application.Current.MainPage.Height * 0.85;
        }

    }

}

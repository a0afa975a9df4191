using GEOS.ViewModels.HRM.Expenses.Reports;
using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport_PopUpMealBudget : PopupPage
    {
        // Built by InitializeComponent; the week labels are also the width sources of the weekly
        // rows (CreateWeekBudgetTemplate).
        Label dateLabel, budgetLabel, expensesLabel, balanceLabel;
        Label weekNumberLabel, budgetWeekLabel, totalSpentWeekLabel, balanceWeekLabel;
        Frame popup;

        public EditReport_PopUpMealBudget(EditReportViewModel _vm)
        {
            InitializeComponent();

            // Shares the edit-report screen's view model, which holds the budget data and the tab
            // commands.
            BindingContext = _vm;
        }
    }
}

using GEOS.Helpers;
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

    }
}

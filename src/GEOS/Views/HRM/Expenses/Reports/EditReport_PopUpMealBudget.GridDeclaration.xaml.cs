using Acr.UserDialogs;
using DevExpress.XamarinForms.Grid;
using GEOS.Classes;
using GEOS.Services;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport_PopUpMealBudget : Rg.Plugins.Popup.Pages.PopupPage
    {
    }
}

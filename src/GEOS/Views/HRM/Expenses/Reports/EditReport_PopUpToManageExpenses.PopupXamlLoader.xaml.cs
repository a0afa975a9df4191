/*
 * Loads this popup page's layout from its XAML at runtime, then binds the Frame named "popup" to a
 * field.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using GEOS.Models;
using Acr.UserDialogs;
using GEOS.ViewModels;
using GEOS.ViewModels.HRM.Expenses.Reports;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class EditReport_PopUpToManageExpenses : PopupPage
    {
        /// <summary>
        /// Stays null until __InitComponentRuntime has run.
        /// </summary>
        private global::Xamarin.Forms.Frame popup;

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::GEOS.Views.HRM.Expenses.Reports.EditReport_PopUpToManageExpenses));
            // Must follow LoadFromXaml, because loading is what registers the "popup" name in the
            // page's name scope.
            popup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>((global::Xamarin.Forms.Element)this , "popup");
        }
    }
}

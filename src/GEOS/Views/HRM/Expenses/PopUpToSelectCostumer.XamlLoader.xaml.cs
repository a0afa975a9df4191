/*
 * Builds this popup page's layout at runtime by parsing the XAML resource tied to its type and
 * applying it to the instance.
 */
using GEOS.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToSelectCostumer : Rg.Plugins.Popup.Pages.PopupPage, System.ComponentModel.INotifyPropertyChanged
    {
        private void __InitComponentRuntime()
        {
            // The type argument selects which XAML resource is loaded onto this page.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::GEOS.Views.HRM.Expenses.PopUpToSelectCostumer));
        }
    }
}

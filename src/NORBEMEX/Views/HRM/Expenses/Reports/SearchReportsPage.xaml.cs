/*
 * Loads this page's XAML markup at runtime, then looks up the two list views it declares by name
 * and stores them in fields.
 */
using NORBEMEX.ViewModels.HRM.Expenses.Reports;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORBEMEX.Views.HRM.Expenses.Reports
{
    public partial class SearchReportsPage : ContentPage
    {
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::NORBEMEX.Views.HRM.Expenses.Reports.SearchReportsPage));
            // These lookups must follow LoadFromXaml, because the named elements join the page's
            // name scope only once the markup has been loaded.
            statusList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "statusList");
            categoriesList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "categoriesList");
        }
    }
}

/*
 * Gives the search reports page a public field that holds its reports view model.
 */
using DevExpress.XamarinForms.Grid;
using GEOS.Services;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class SearchReportsPage : ContentPage
    {
        /// <summary>
        /// Starts as null because nothing here assigns it.
        /// </summary>
        public SearchReportsViewModel _searchReportsViewModel;
    }
}

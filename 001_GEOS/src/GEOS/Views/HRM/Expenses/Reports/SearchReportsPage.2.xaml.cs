using DevExpress.XamarinForms.Grid;
using GEOS.Models.Components;
using GEOS.Services;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchReportsPage : ContentPage
    {
        public SearchReportsViewModel _searchReportsViewModel;

        public SearchReportsPage()
        {
            InitializeComponent();

            // Read after InitializeComponent, since the XAML may set BindingContext there; stays
            // null when the context isn't a SearchReportsViewModel.
            _searchReportsViewModel = BindingContext as SearchReportsViewModel;
        }
    }
}

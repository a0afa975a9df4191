/*
 * Creates the Xamarin.Forms page with no arguments and builds its view from the compiled XAML.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GEOS.ViewModels.HRM.Expenses.Reports.EditReportViewModel;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport : ContentPage
    {
        public EditReport()
        {
            // Named XAML elements stay null until this call assigns them, so it must run first.
            InitializeComponent();
        }
    }
}

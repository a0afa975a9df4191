using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddReport : ContentPage
	{
        public AddReport()
        {
            // InitializeComponent builds the XAML tree; named elements stay null until then.
            InitializeComponent();
        }
	}
}

/*
 * Gives the report page a parameterless constructor that only builds its layout from the compiled
 * XAML.
 */
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_AddReportPage : ContentPage
    {
        public TSM_AddReportPage()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}

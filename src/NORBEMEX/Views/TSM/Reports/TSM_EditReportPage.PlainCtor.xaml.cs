/*
 * Gives the page a parameterless constructor that builds its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.TSM.Reports {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_EditReportPage : ContentPage {
        public TSM_EditReportPage() {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}

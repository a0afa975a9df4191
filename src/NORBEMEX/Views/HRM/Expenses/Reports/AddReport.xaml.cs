/*
 * Code-behind for a XAML page whose constructor only loads the compiled markup.
 */
using NORBEMEX.Models;
using NORBEMEX.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddReport : ContentPage
    {
        public AddReport()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

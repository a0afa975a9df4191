/*
 * Code-behind for a page whose content is declared in XAML that is compiled at build time.
 */
using DevExpress.XamarinForms.Scheduler;
using NORBEMEX.Services;
using NORBEMEX.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeavesManager : ContentPage
    {
        public LeavesManager()
        {
            // Builds the controls declared in XAML; without this call the page shows nothing.
            InitializeComponent();
        }

    }
}

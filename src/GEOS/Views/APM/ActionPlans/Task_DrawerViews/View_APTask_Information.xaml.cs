/*
 * Builds a content view from compiled XAML whose bindings resolve against the drawer view model
 * handed to its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.APM.ActionPlans;

namespace GEOS.Views.APM.ActionPlans.Task_DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_APTask_Information : ContentView
    {
        public View_APTask_Information(AP_TaskDrawerViewModel _vm)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-created elements already exist when
            // their bindings pick up this context.
            this.BindingContext = _vm;
        }
    }
}

/*
 * Hosts a compiled XAML content view and makes the supplied drawer view model its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.QRModule;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainInfo : ContentView
    {
        public MainInfo(ModuleTSM_DrawerViewModel _vm)
        {
            InitializeComponent();
            // Child elements created by InitializeComponent inherit this context for their
            // bindings.
            BindingContext = _vm;
        }
    }
}

/*
 * Xamarin.Forms content view that loads its compiled XAML layout and binds it to the drawer view
 * model its creator supplies.
 */
using GEOS.ViewModels.TSM.QRModule;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentationInfo : ContentView
    {
        public DocumentationInfo(ModuleTSM_DrawerViewModel _vm)
        {
            InitializeComponent();
            // Child elements inherit this context, so the XAML bindings resolve against the
            // supplied view model.
            this.BindingContext = _vm;
        }
    }
}

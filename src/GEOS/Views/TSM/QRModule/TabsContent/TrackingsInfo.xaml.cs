/*
 * Content view that loads its compiled XAML layout, then binds it to the drawer view model its
 * creator supplies.
 */
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackingsInfo : ContentView
    {
        public TrackingsInfo(ModuleTSM_DrawerViewModel _vm)
        {
            InitializeComponent();

            BindingContext = _vm;
        }
    }
}

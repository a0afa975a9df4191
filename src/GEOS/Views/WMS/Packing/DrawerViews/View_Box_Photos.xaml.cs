/*
 * Builds a compiled XAML content view whose data comes from a view model passed in by its creator.
 */
using GEOS.ViewModels.WMS.Packing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Box_Photos : ContentView
    {
        public View_Box_Photos(BoxDrawerManagerViewModel _vm)
        {
            InitializeComponent();
            // Bindings in the XAML without their own source resolve against this passed-in
            // instance.
            BindingContext = _vm;
        }
    }
}

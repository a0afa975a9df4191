/*
 * Loads its compiled XAML layout, then binds every XAML binding in this view to the view model
 * passed to the constructor.
 */
using GEOS.ViewModels.WMS.Packing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Box_Information : ContentView
	{
		public View_Box_Information( BoxDrawerManagerViewModel _vm)
		{
			InitializeComponent ();
            BindingContext = _vm;
		}
	}
}

/*
 * A drawer panel that binds its XAML to a box drawer view model supplied by the caller and passes
 * search bar edits to that model.
 */
using GEOS.Models;
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using GEOS.Models.WMS.Packing;
using GEOS.ViewModels.WMS.Packing;
using System;
using Xamarin.Essentials;

namespace GEOS.Views.WMS.Packing.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Box_Contents : ContentView
    {
        BoxDrawerManagerViewModel _vm;
        public View_Box_Contents(BoxDrawerManagerViewModel _viewModel)
        {
            InitializeComponent();

            // The same instance serves as the binding source and as the target for the forwarded
            // search events.
            BindingContext = _vm = _viewModel;
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Sender and arguments are passed through unchanged; the view model handles the
            // search.
            _vm.SearchBar_TextChanged(sender, e);
        }
    }
}

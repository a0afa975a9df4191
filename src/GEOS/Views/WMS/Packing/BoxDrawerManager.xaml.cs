/*
 * Code-behind for a page with a side drawer: it sizes the drawer, binds a view model that is told
 * each time the page appears, and toggles or closes the drawer from two handlers.
 */
using GEOS.ViewModels.WMS.Packing;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxDrawerManager : ContentPage
    {
        private BoxDrawerManagerViewModel _vm;
        public BoxDrawerManager()
        {
            InitializeComponent();
            // Read once at construction, e.g. a main page 400 wide gives a 300-wide drawer.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 100;
            BindingContext = _vm =  new BoxDrawerManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void Open_Drawer(object sender, EventArgs e)
        {
            // Toggles, so a second tap closes the drawer again.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

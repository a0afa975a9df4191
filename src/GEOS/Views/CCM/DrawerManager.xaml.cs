/*
 * Code-behind for a page that makes its view model the binding context, passes page appearance on
 * to it, and opens or closes a drawer from event handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawerManager : ContentPage
    {
        ViewModels.CCM.DrawerManagerViewModel _vm;

        public DrawerManager()
        {
            InitializeComponent();

            // The same instance is kept in _vm so OnAppearing can reach it without casting
            // BindingContext.
            BindingContext = _vm = new ViewModels.CCM.DrawerManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }

        //Drawer
        private void Open_Drawer(object sender, EventArgs e)
        {
            // Toggles the drawer, so a second call closes it.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

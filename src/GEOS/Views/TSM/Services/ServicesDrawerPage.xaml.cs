/*
 * Code-behind for a page with a side drawer that keeps one view model for its bindings, forwards
 * each appearance to it, and opens or closes the drawer from event handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.Services;
using System;
using GEOS.Models;
using DevExpress.XamarinForms.Navigation;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ServicesDrawerPage : ContentPage
    {
        ServicesDrawerViewModel _vm;

        public ServicesDrawerPage()
        {
            InitializeComponent();
            // The drawer leaves a 100-unit strip of the main page showing, so a 400-wide page
            // gives a 300-wide drawer.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 100;
            // The same instance is kept in _vm so OnAppearing can reach it.
            BindingContext = _vm = new ServicesDrawerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void Open_Drawer(object sender, EventArgs e)
        {
            // This toggles, so one control can both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

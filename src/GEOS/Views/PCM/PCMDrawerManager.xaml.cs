/*
 * Xamarin.Forms page that makes its view model the binding context, passes page appearance on to
 * it, and opens or closes a drawer from event handlers.
 */
using System;
using GEOS.ViewModels.PCM.Articles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PCMDrawerManager : ContentPage
    {

        PCMDrawerManagerViewModel _vm;

        public PCMDrawerManager()
        {

            InitializeComponent();
            // Keeping the same instance in _vm lets OnAppearing reach it without casting
            // BindingContext.
            BindingContext = _vm = new PCMDrawerManagerViewModel();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        void Open_Drawer(object sender, System.EventArgs e)
        {
            // This toggles, so a second tap closes the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        void Close_Drawer(object sender, System.EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }

}

/*
 * Creates one view model, binds it as the page's binding context and notifies it each time the
 * page appears, while two handlers toggle or close the drawer declared in the XAML.
 */
using DevExpress.XamarinForms.Navigation;
using GEOS.ViewModels.PCM.Modules;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Modules
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModulesDrawerManager : ContentPage
    {
        ModulesDrawerManagerViewModel _vm;

        public ModulesDrawerManager()
        {
            InitializeComponent();
            BindingContext = _vm = new ModulesDrawerManagerViewModel();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void Open_Drawer(object sender, EventArgs e)
        {
            // Inverts the current state, so a repeated tap closes an open drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }
        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

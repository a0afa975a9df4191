/*
 * Pairs the page with one view model that serves as its binding context and is told each time the
 * page appears; two handlers open, toggle or close the markup's drawer.
 */
using GEOS.ViewModels.PCM.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComponentDrawerManager : ContentPage
    {
        CompDrawerManagerViewModel _vm;

        public ComponentDrawerManager()
        {
            InitializeComponent();
            // The field keeps the same instance the bindings use, so OnAppearing reaches it.
            BindingContext = _vm = new CompDrawerManagerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        /// <summary>
        /// Despite its name, this flips the drawer, so a second tap closes it.
        /// </summary>
        private void Open_Drawer(object sender, System.EventArgs e) => drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        private void Close_Drawer(object sender, System.EventArgs e) => drawer.IsDrawerOpened = false;
    }
}

/*
 * Code-behind for a page that binds a fresh view model, tells it each time the page appears, and
 * opens or closes a side drawer from a filter toolbar button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.APM.ActionPlans;

namespace GEOS.Views.APM.ActionPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class APListManager : ContentPage
    {
        private APListManagerViewModel _vm;
        private Command OpenDrawer;
        public APListManager()
        {
            InitializeComponent();
            // Drawer width follows the main page width, so a 400-wide page gives a 300-wide
            // drawer.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 100;
            BindingContext = _vm = new APListManagerViewModel();
            OpenDrawer = new Command(Open_Drawer);
            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "ic_filterWhite",
                Command = OpenDrawer
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model is notified on every appearance, not only the first.
            _vm.OnAppearing();
        }

        private void Open_Drawer()
        {
            // Toggles the drawer, so a second tap of the filter button closes it again.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }
        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

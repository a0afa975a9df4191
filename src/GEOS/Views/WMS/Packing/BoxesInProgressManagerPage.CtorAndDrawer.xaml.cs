/*
 * Builds the packing page that lists boxes in progress. It creates its view model as the binding
 * context, gives the filter combos and status tabs their templates, and adds a toolbar button that
 * shows or hides the filter drawer; each appearance is passed on to the view model.
 */
using DevExpress.XamarinForms.Scheduler;
using GEOS.ViewModels.WMS.Packing;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        private BoxesInProgressManagerVM _vm;
        private Command OpenDrawer;

        public BoxesInProgressManagerPage()
        {
            InitializeComponent();

            // Sizes the drawer from the main page width at construction, leaving 100 units
            // uncovered.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 100;

            // Keeping the instance in _vm lets OnAppearing reach it without casting
            // BindingContext.
            BindingContext = _vm = new BoxesInProgressManagerVM();
            // The filter lists and the status tabs are built by the templates of the other pieces.
            customerCombo.ItemTemplate = CreateCustomerItemTemplate();
            stackableCombo.ItemTemplate = CreateEnumeratedItemTemplate();
            tabView.ItemHeaderTemplate = CreateBoxesStatesGroupTemplate();
            tabView.ItemTemplate = CreateBoxesTabTemplate();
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
            _vm.OnAppearing();
        }

        void Open_Drawer()
        {
            // Toggles rather than opens, so the toolbar button both opens and closes the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        /// <summary>
        /// Unlike Open_Drawer, this only closes, whatever the current state.
        /// </summary>
        private void Close_Drawer(object sender, EventArgs e)
        {
            // hide the drawer
            drawer.IsDrawerOpened = false;
        }
    }
}

/*
 * Page that shows sites per region in tabs, with a side drawer for filters. It creates its view
 * model as the binding context and tells it each time the page appears. The toolbar filter button
 * toggles the drawer, and Close_Drawer always shuts it.
 */
using System;
using GEOS.ViewModels.CRM.Sites;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesManager : ContentPage
    {
        SitesManagerViewModel _vm;
        private Command OpenDrawer;
        public SitesManager()
        {
            InitializeComponent();
            // Leaves a 100-unit strip of the page uncovered, e.g. a 400-wide main page gives a
            // 300-wide drawer.
            drawer.DrawerWidth = ((VisualElement)Xamarin.Forms.Application.Current.MainPage).Width - 100;
            // The view model is kept in _vm so OnAppearing can call it later.
            BindingContext = _vm = new SitesManagerViewModel();
            // Each region's tab is built by CreateRegionTemplate: filter chips, then the customers
            // with their sites.
            tabView.ItemTemplate = CreateRegionTemplate();

            OpenDrawer = new Command(Open_Drawer);
            ToolbarItems.Add(new ToolbarItem { IconImageSource = "ic_filterWhite", Command = OpenDrawer });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void Open_Drawer()
        {
            // Toggling lets the one toolbar button both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

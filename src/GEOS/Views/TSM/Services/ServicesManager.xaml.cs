/*
 * Code-behind for the services page. It creates the view model as binding context, adds a report
 * toolbar button and a drawer toggle button, and forwards page appearance and search text changes
 * to the view model. The drawer opens only while the view model's DrawerIsEnable is true, and
 * closing the drawer clears the search bar first.
 */
using System;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using Diacritics;
using Xamarin.CommunityToolkit.UI.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using GEOS.ViewModels.TSM.Services;
using GEOS.ViewModels;
using System.Timers;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesManager : ContentPage
    {
        //ViewModel
        ServicesManagerViewModel _vm;

        // Commands
        Xamarin.Forms.Command OpenDrawer;

        public ServicesManager()
        {
            InitializeComponent();

            // The width is read once, here, leaving a 100-unit strip beside the drawer.
            drawer.DrawerWidth = (App.Current.MainPage.Width - 100);

            BindingContext = _vm = new ServicesManagerViewModel();

            //Set toolbar items
            OpenDrawer = new Command(Open_Drawer);
            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "sendReport.png",
                Command = _vm.SendServicesToNewReport
            });
            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "ic_filterWhite",
                Command = OpenDrawer
            }) ;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's OnAppearing is async void, so this returns before the services
            // finish loading.
            _vm.OnAppearing();
        }

        /// <summary>
        /// When the drawer is disabled, tapping the filter button does nothing; otherwise each tap
        /// flips it between open and closed.
        /// </summary>
        void Open_Drawer()
        {
            if (_vm.DrawerIsEnable)
                this.drawer.IsDrawerOpened = !this.drawer.IsDrawerOpened;
        }
        void Close_Drawer(object sender, EventArgs e)
        {
            ClearSearchBar(sender, e);
            this.drawer.IsDrawerOpened = false;
        }
        void ClearSearchBar(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(searchBar.Text))
            {
                // Setting the text to null raises TextChanged with a null value, which the view
                // model ignores.
                searchBar.Text = null;
            }
        }

        void SearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }

        void DateEdit_Tap(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (!String.IsNullOrEmpty(searchBar.Text))
            {
                // Unlike ClearSearchBar, this sets an empty string, so the view model receives a
                // zero-length text rather than null.
                searchBar.Text = string.Empty;
            }
        }
    }
}

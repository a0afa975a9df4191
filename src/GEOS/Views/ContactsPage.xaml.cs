/*
 * Shows a contacts list bound to its own view model, forwarding search text and page appearance to
 * it, with a filter drawer opened from a toolbar button. The drawer opens only after employees
 * have loaded, and company and location data are fetched the first time it is needed. Closing the
 * drawer also clears the search text. The back button is intercepted and replaced by a quit
 * confirmation.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Navigation;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class ContactsPage : ContentPage
    {
        #region Feilds

        ContactsPageViewModel _vm;
        Command OpenDrawer;

        #endregion

        #region Constructor

        public ContactsPage()
        {
            InitializeComponent();
            BindingContext = _vm = new ContactsPageViewModel();
            // The drawer is the main page width minus 80 (a 400-wide page gives a 320 drawer),
            // read once here, so later width changes are not followed.
            drawer.DrawerWidth = Convert.ToDouble(App.Current.MainPage.Width) - 80;
            OpenDrawer = new Command(new Action(Open_Drawer));
            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "ic_filterWhite",
                Command = OpenDrawer
            });
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        #endregion

        #region VoidMethods

        private async void Open_Drawer()
        {
            // With no employees there is nothing to filter, so the toolbar button does nothing.
            if (_vm.EmployeesList.Count == 0)
                return;

            // Companies load lazily; while the list stays empty, every open tries the load again.
            if (_vm.CompaniesList.Count == 0)
                await _vm.LoadCompaniesAndLocationsInfo();

            // Toggling lets the same toolbar button both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }       

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }

        private void CloseFilterDrawer(object sender, EventArgs e)
        {
            ClearSearchBar(sender, e);
            drawer.IsDrawerOpened = false;
        }

        private void ClearSearchBar(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(searchBar.Text))
            {
                // Setting Text to null raises the SearchBar's TextChanged event.
                searchBar.Text = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.QuitApplication,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Exit,
                    OnAction = (bool confirmed) => { if (confirmed) DependencyService.Get<ICloseApplication>()?.closeApplication(); }
                });
            });

            // Returning true cancels the default back navigation; the app only closes if the user
            // confirms and an ICloseApplication implementation is registered.
            return true;
        }
        #endregion
    }
}

/*
 * Hosts a customer contacts page whose view model serves as binding context and receives
 * appearance and search text events. A toolbar button toggles a filter drawer, but only when the
 * view model's customer list has entries. Closing the drawer through its handler clears the search
 * bar first.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Navigation;
using GEOS.ViewModels.CRM.Contacts;

namespace GEOS.Views.CRM.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsManager : ContentPage
    {
        private ContactsManagerViewModel _vm;
        public ContactsManager()
        {
            InitializeComponent();

            // The same instance is kept in _vm so handlers can call it directly.
            BindingContext = _vm = new ContactsManagerViewModel();

            // The drawer width is fixed from the main page width at construction, so a 400-unit
            // page gives a 320-unit drawer.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 80;

            OpenDrawer = new Command(Open_Drawer);
            ToolbarItems.Add(new ToolbarItem { IconImageSource = "ic_filterWhite", Command = OpenDrawer });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        #region Drawer
        Command OpenDrawer { get; set; }

        void Open_Drawer()
        {
            // With no customers, the button does nothing.
            if (_vm.CustomersList.Count == 0) return;
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }

        void CloseFilterDrawer(object sender, EventArgs e)
        {
            this.ClearSearchBar(sender, e);
            drawer.IsDrawerOpened = false;
        }

        void ClearSearchBar(object sender, EventArgs e)
        {
            // Text is reset only when something is entered.
            if (!String.IsNullOrEmpty(searchBar.Text))
            {
                searchBar.Text = null;
            }
        }
        #endregion
    }
}

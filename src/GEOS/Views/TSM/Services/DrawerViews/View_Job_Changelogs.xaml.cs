/*
 * Displays a list of change logs with a filter drawer. The view model built from the given list
 * becomes the binding context, search text changes are forwarded to it, and a messaging-center
 * message toggles the drawer.
 */
using System.Collections.Generic;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.TSM.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_Changelogs : ContentView
    {
        View_ChangeLogs_ViewModel _vm;

        public View_Job_Changelogs(List<ChangeLogs_FindService> changeLogs)
        {
            InitializeComponent();

            // The drawer is 100 units narrower than the main page, so a 400-wide page gives a
            // 300-wide drawer.
            drawer_changeLogFilter.DrawerWidth = Application.Current.MainPage.Width - 100;
            BindingContext = _vm = new View_ChangeLogs_ViewModel(changeLogs);
            MessagingCenter.Subscribe<ServicesDrawerViewModel>(this, "TSM_OpenFilterDrawer", s =>
            {
                Open_FiltersDrawer();
            });
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged();
        }

        private void Open_FiltersDrawer()
        {
            // The drawer is toggled only when there are change logs and no date errors, so a
            // second message closes it.
            if (_vm.HaveChangeLogs && !_vm.HasErrorDates)
            {
                //Open Drawer
                drawer_changeLogFilter.IsDrawerOpened = !drawer_changeLogFilter.IsDrawerOpened;
            }
        }
        
        private void Close_FiltersDrawer(object sender, System.EventArgs e)
        {
            // Sets closed outright instead of toggling.
            drawer_changeLogFilter.IsDrawerOpened = false;
        }
    }
}

using GEOS.ViewModels.SRM;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 
namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOrdersManager : ContentPage
    {
        POManagerViewModel _vm;
 
        public PurchaseOrdersManager()
        {
            InitializeComponent();
            // One view model serves both binding and OnAppearing, so the two always act on the
            // same instance.
            BindingContext = _vm = new POManagerViewModel();
            // Sized from the main page width when the page is built, leaving 100 units of the page
            // uncovered; for example a 400-wide page gives a 300-wide drawer.
            drawer.DrawerWidth = Application.Current.MainPage.Width - 100;
            // The tabs are built by the template loaders of the other pieces: one tile per status
            // group, and the group's orders with the warehouse choice and the filter chips.
            tabView.ItemHeaderTemplate = new DataTemplate(new StatusHeaderTemplate { parentValues = new object[] { tabView, drawer, this } }.LoadDataTemplate);
            tabView.ItemTemplate = new DataTemplate(new OrderListTemplate { root = this, parentValues = new object[] { tabView, drawer, this } }.LoadDataTemplate);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the data refreshes each time the page is shown.
            _vm.OnAppearing();
        }
 
        void FiltersButton_Clicked(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }
        void CloseFilterDrawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

/*
 * Shows a catalogue page with a side drawer whose width follows the main page, bound to a new view
 * model. A toolbar filter icon toggles the drawer, and each appearance is passed to the view
 * model.
 */
using DevExpress.XamarinForms.Navigation;
using GEOS.ViewModels.CCM;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CCatalogueManager : ContentPage
    {
        CCatalogueManagerViewModel _vm;
        Command OpenDrawer;
        public CCatalogueManager()
        {
            InitializeComponent();
            // Width comes from the app's main page, so a 400-wide main page gives a 300-wide
            // drawer.
            drawer.DrawerWidth = (TabItemLength)(Application.Current.MainPage.Width - 100);
            BindingContext = _vm = new CCatalogueManagerViewModel();
            OpenDrawer = new Command((() => { Open_Drawer(); }));
            ToolbarItems.Add(new ToolbarItem()
            {
                IconImageSource = "ic_filterWhite", Command = OpenDrawer
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
        void Open_Drawer()
        {
            // Toggling lets the same toolbar icon both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }
    }
}

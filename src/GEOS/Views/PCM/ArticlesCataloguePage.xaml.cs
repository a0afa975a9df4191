/*
 * Shows an articles catalogue page around a drawer, with a toolbar button that toggles the drawer
 * and a message from the view model that closes it. The page creates its own view model and calls
 * it each time the page appears.
 */
using System;
using DevExpress.XamarinForms.Navigation;
using GEOS.ViewModels.PCM.Articles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesCataloguePage : ContentPage
    {
        private ArticlesCatalogueViewModel _vm;
        private Command OpenDrawer;

        public ArticlesCataloguePage()
        {
            InitializeComponent();
            // Keeping the view model in _vm lets OnAppearing forward to the same instance that is
            // bound.
            BindingContext = _vm = new ArticlesCatalogueViewModel();

            // Messages from any ArticlesCatalogueViewModel sender close this drawer, not only from
            // _vm.
            MessagingCenter.Subscribe<ArticlesCatalogueViewModel>(this, "CloseDrawer_ArticlesCatalogue", (s) =>
            {
                drawer.IsDrawerOpened = false;
            });

            OpenDrawer = new Command(Open_Drawer);

            ToolbarItems.Add(new ToolbarItem()
            {
                IconImageSource = "ic_list_header",
                Command = OpenDrawer
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void Open_Drawer()
        {
            // The toggle lets the same toolbar button both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        private void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

/*
 * Builds the articles catalogue page with its own view model and controls a side drawer, which a
 * toolbar button toggles and which a view model message or an event closes.
 */
using System;
using DevExpress.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels;
using GEOS.Models;
using GEOS.ViewModels.WMS.Articles;

namespace GEOS.Views.WMS.Articles
{
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
        /**********************************
         * 
         *004: ArticlesCatalogue (WMS_ArticlesCatalogue)
         * Constructor
         * 
         * ********************************/

        WMS_ArticlesCatalogueViewModel _vm;
        Command OpenDrawer;
        public WMS_ArticlesCatalogue()
        {
            InitializeComponent();
            // The same instance is kept in _vm so OnAppearing can call into it.
            BindingContext = _vm = new WMS_ArticlesCatalogueViewModel();
            // The drawer closes whenever the view model sends this exact message name.
            MessagingCenter.Subscribe<WMS_ArticlesCatalogueViewModel>(this, "WMS_CloseDrawer_ArticlesCatalogue", (s) =>
            {
                drawer.IsDrawerOpened = false;
            });
            OpenDrawer = new Command(Open_Drawer);
            this.ToolbarItems.Add(new ToolbarItem { IconImageSource = "ic_list_header", Command = OpenDrawer });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model runs its own appearing step each time the page shows.
            _vm.OnAppearing();
        }

        void Open_Drawer()
        {
            // Toggling lets one toolbar button both open and close the drawer.
            drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
        }

        /// <summary>
        /// Unlike Open_Drawer, this always closes the drawer, whatever its state.
        /// </summary>
        void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;
        }
    }
}

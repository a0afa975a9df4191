/*
 * Closes this page's drawer by setting its opened flag to false; the method takes the catalogue
 * view model as its argument.
 */
using GEOS.ViewModels.WMS.Articles;
using Xamarin.Forms;

namespace GEOS.Views.WMS.Articles
{
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
        private void CloseDrawer(WMS_ArticlesCatalogueViewModel s) { drawer.IsDrawerOpened = false; }
    }
}

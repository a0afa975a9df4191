/*
 * Shuts the catalogue page's side drawer by clearing its opened flag.
 */
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.ViewModels;
using GEOS.ViewModels.PCM.Articles;
using Xamarin.Forms;

namespace GEOS.Views.PCM
{
    public partial class ArticlesCataloguePage : ContentPage
    {
        /// <summary>
        /// The view model argument goes unused; every call just closes the drawer.
        /// </summary>
        private void OnCloseDrawer(ArticlesCatalogueViewModel obj) => this.drawer.IsDrawerOpened = false;
    }
}

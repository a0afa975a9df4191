using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
    }
}

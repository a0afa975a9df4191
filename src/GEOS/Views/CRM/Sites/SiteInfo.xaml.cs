/*
 * Code-behind for a compiled XAML page that builds its layout and binds it to a new
 * SiteInfoViewModel.
 */
using GEOS.Models.CRM;
using GEOS.ViewModels.CRM.Sites;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteInfo : ContentPage
    {
        private SiteInfoViewModel _vm;

        public SiteInfo()
        {
            InitializeComponent();
            // Each page instance gets its own view model, so no state is shared between pages.
            BindingContext = _vm = new SiteInfoViewModel();
        }
    }
}

/*
 * Builds the catalogue manager page by loading its compiled XAML layout, then binding it to a new
 * view model.
 */
using FFImageLoading;
using GEOS.ViewModels.CCM;
using Rg.Plugins.Popup.Services;
using System.Security;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CCatalogueManager : ContentPage
    {
        public CCatalogueManager()
        {
            InitializeComponent();
            // Each constructed page gets its own new view model instance.
            BindingContext = new CCatalogueManagerVM();
        }
    }
}

/*
 * Parameterless constructor for the SitesManager Xamarin.Forms page, whose XAML layout is compiled
 * at build time.
 */
using GEOS.Models.CRM;
using GEOS.Services;
using GEOS.ViewModels.CRM.Sites;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesManager : ContentPage
    {
        public SitesManager()
        {
            // Builds the controls from the XAML markup; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}

/*
 * Partial page class whose parameterless constructor only builds the layout declared in the page's
 * compiled XAML.
 */
using Xamarin.CommunityToolkit.Extensions;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using FFImageLoading.Forms;
using DevExpress.XamarinForms.Scheduler.Internal;
using Xamarin.Essentials;
using Image = Xamarin.Forms.Image;

using GEOS.Services.SRM;
using GEOS.Models.SRM;
using GEOS.ViewModels.SRM;
using GEOS.Components;


namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPOPage : ContentPage
    {
        /// <summary>
        /// Sets no binding context or other state here.
        /// </summary>
        public InfoPOPage()
        {
            // Creates the XAML-declared controls; without this call the page stays empty and named
            // elements remain null.
            InitializeComponent();
        }
    }
}

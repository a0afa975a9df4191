/*
 * Rebinds the page to a newly created view model whenever it appears.
 */
using GEOS.Services;
using GEOS.ViewModels.WMS.Packing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GEOS.Views.WMS.Packing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        protected override void OnAppearing()
        {
            // Each appearance replaces the previous view model rather than reusing it.
            BindingContext = new BoxesInProgressManagerVM();

            base.OnAppearing();
        }
    }
}

/*
 * Code-behind for a XAML page that creates its own view model, binds it, and passes each
 * appearance of the page on to it.
 */
using GEOS.Services;
using GEOS.ViewModels.WMS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WMSPage : ContentPage
    {
        private ViewModels.WMS.WMSPageViewModel _vm;
        public WMSPage()
        {
            InitializeComponent();

            // _vm holds the same instance that is bound, so OnAppearing notifies the view model
            // the page displays.
            BindingContext = _vm = new WMSPageViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every showing of the page, not only at construction.
            _vm.OnAppearing();
        }
    }
}

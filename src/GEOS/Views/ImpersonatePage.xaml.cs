/*
 * Xamarin.Forms page that creates its own view model, binds to it and forwards each appearing
 * event to it.
 */
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ImpersonatePage : ContentPage
    {
        private ImpersonatePageViewModel _vm;

        public ImpersonatePage()
        {
            InitializeComponent();
            // The same instance is kept in the field so OnAppearing reaches the bound view model.
            BindingContext = _vm = new ImpersonatePageViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
    }
}

/*
 * Xamarin.Forms page that builds its own view model, makes it the binding context, and notifies
 * that view model each time the page appears.
 */
using GEOS.ViewModels.TSM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSMPage : ContentPage
    {
        private TSMPageViewModel _viewModel;

        public TSMPage()
        {
            InitializeComponent();

            // The field keeps the same instance as the binding context, so OnAppearing can reach
            // it without casting.
            BindingContext = _viewModel = new TSMPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}

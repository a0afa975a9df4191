/*
 * Builds the page from compiled XAML, binds it to a new PCMpageViewModel and passes each
 * appearance of the page on to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.PCM;

namespace GEOS.Views.PCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PCMpage : ContentPage
    {
        PCMpageViewModel _vm;

        public PCMpage()
        {
            InitializeComponent();

            // The view model is also kept in _vm so OnAppearing can call it without casting
            // BindingContext.
            BindingContext = _vm = new PCMpageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

/*
 * Xamarin.Forms page that creates its own AddSparePartViewModel as binding context and passes each
 * page appearance on to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Services;
using GEOS.ViewModels.TSM.Services;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSparePartPage : ContentPage
    {
        AddSparePartViewModel _vm;
        public AddSparePartPage()
        {
            InitializeComponent();
            // Keeping the instance in _vm lets OnAppearing call it without casting BindingContext.
            this.BindingContext = _vm = new AddSparePartViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

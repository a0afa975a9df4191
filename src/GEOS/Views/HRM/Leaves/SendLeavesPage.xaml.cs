/*
 * Page that builds its own SendLeavesViewModel as binding context and forwards each appearance of
 * the page to it.
 */
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendLeavesPage : ContentPage
    {
        SendLeavesViewModel _vm;

        public SendLeavesPage()
        {
            InitializeComponent();

            // The same instance is kept in _vm so OnAppearing can call it without casting
            // BindingContext.
            BindingContext = _vm = new SendLeavesViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
    }
}

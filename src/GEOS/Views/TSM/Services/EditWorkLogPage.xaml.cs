/*
 * Code-behind for a Xamarin.Forms page that builds its own EditWorkLogViewModel as binding context
 * and passes each appearance of the page on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.ViewModels.TSM.Services;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditWorkLogPage : ContentPage
    {
        EditWorkLogViewModel _vm;

        public EditWorkLogPage()
        {
            InitializeComponent();
            // The field keeps the view model so OnAppearing can call it without casting
            // BindingContext.
            this.BindingContext = _vm = new EditWorkLogViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}

/*
 * Code-behind for an expense page: it creates one view model, binds the page to it and forwards
 * appearing and back-button events to it.
 */
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddExpense : ContentPage
    {
        private AddExpenseViewModel _vm;
        public AddExpense()
        {
            InitializeComponent();

            BindingContext = _vm = new AddExpenseViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            _vm.PerformBackButtonPressed();

            // Returning true marks the back press as handled, so Xamarin.Forms does not pop the
            // page itself.
            return true;
        }
    }
}

/*
 * Popup page that binds its XAML to its own newly created AddExpenseViewModel, which it also keeps
 * in a field.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.HRM.Expenses;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToPickImage : PopupPage
    {
        AddExpenseViewModel _viewModel;

        public PopUpToPickImage()
        {
            InitializeComponent();

            // The chained assignment puts one instance in both the field and BindingContext, so
            // code and bindings share its state.
            BindingContext =
            _viewModel = new AddExpenseViewModel();
        }
    }
}

/*
 * Popup page compiled from XAML whose constructor builds its view and binds it to a new
 * edit-expense view model.
 */
using Rg.Plugins.Popup.Pages;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToPickImageEDIT : PopupPage
    {
        EditExpenseViewModel _viewModel;
        public PopUpToPickImageEDIT()
        {
            InitializeComponent();
            // Each popup creates its own view model instance, kept in the field and set as the
            // binding context.
            BindingContext = _viewModel = new EditExpenseViewModel();
        }
    }
}

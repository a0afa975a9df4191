/*
 * Code-behind for an expenses search page that builds its view model once, forwards appearing and
 * search-text events to it, and clears list selections after each tap.
 */
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchExpensesPage : ContentPage
    {
        SearchExpensesViewModel _vm;

        public SearchExpensesPage()
        {
            InitializeComponent();
            // Storing the instance in _vm lets the event handlers below reach the bound view
            // model.
            BindingContext = _vm = new SearchExpensesViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }

        private void statusList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            statusList.SelectedItem = null;
        }

        private void categoriesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            categoriesList.SelectedItem = null;
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page that creates its own SearchReportsViewModel, binds to it,
 * and passes appearance and search-bar text changes on to it. A selection in either list is
 * cleared at once, so no item stays highlighted.
 */
using System;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchReportsPage : ContentPage
    {
        SearchReportsViewModel _vm;

        public SearchReportsPage()
        {
            InitializeComponent();

            // The same instance is kept in _vm so handlers can call it without casting
            // BindingContext.
            BindingContext = _vm = new SearchReportsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The view model is notified each time the page is shown, not only once when it is
            // created.
            _vm.OnAppearing();

        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }

        void statusList_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Setting null raises ItemSelected again with a null item, which only clears the
            // selection once more.
            statusList.SelectedItem = null;
        }

        void categoriesList_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            categoriesList.SelectedItem = null;
        }
    }
}

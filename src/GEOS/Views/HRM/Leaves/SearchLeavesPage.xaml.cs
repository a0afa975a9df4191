/*
 * Shows a leave-search page bound to one SearchLeavesViewModel created in the constructor,
 * forwarding each appearance to it, and clearing both lists' selection after every tap.
 */
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchLeavesPage : ContentPage
    {
        private SearchLeavesViewModel _vm;

        public SearchLeavesPage()
        {
            InitializeComponent();
            // The same instance is kept in _vm so OnAppearing can reach it without casting
            // BindingContext.
            BindingContext = _vm = new SearchLeavesViewModel();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }


        private void statusList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight, so tapping the same row again still
            // raises ItemSelected.
            statusList.SelectedItem = null;
        }

        private void typesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Same reset as the status list, for the same reason.
            typesList.SelectedItem = null;
        }
    }
}

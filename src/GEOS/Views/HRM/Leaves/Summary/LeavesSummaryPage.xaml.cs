/*
 * Page that creates a LeavesSummaryViewModel, binds to it, and calls its OnAppearing each time the
 * page appears.
 */
using GEOS.ViewModels.HRM.Leaves.Summary;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Leaves.Summary
{
    public partial class LeavesSummaryPage : ContentPage
    {
        LeavesSummaryViewModel _vm;

        public LeavesSummaryPage()
        {
            InitializeComponent();

            // The view model is also held in _vm so OnAppearing can call it without casting
            // BindingContext.
            BindingContext = _vm = new LeavesSummaryViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
    }
}

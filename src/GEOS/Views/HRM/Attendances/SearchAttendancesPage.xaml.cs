/*
 * Page that builds its own view model as the binding context, passes each appearance on to it, and
 * clears the selection in two lists so any row can be tapped again.
 */
using GEOS.ViewModels.HRM.Attendances;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchAttendancesPage : ContentPage
	{
		private SearchAttendancesViewModel _vm;
		public SearchAttendancesPage()
		{
			InitializeComponent();
			// Keeping the view model in a field lets OnAppearing call it without casting
			// BindingContext.
			BindingContext = _vm = new SearchAttendancesViewModel();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

		private void statusList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection leaves no item selected after a tap.
			statusList.SelectedItem = null;
		}

		private void typesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			typesList.SelectedItem = null;
		}
	}
}

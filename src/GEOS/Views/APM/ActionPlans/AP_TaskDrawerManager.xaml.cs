/*
 * Page that hosts a side drawer bound to a new task-drawer view model, passing its appearing event
 * on to that model; two handlers toggle or close the drawer.
 */
using System;
using GEOS.ViewModels.APM.ActionPlans;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.APM.ActionPlans
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AP_TaskDrawerManager : ContentPage
	{
		AP_TaskDrawerViewModel _vm;

		public AP_TaskDrawerManager()
		{
			InitializeComponent();

			// Read once at construction: the drawer stays 100 units narrower than the main page's
			// width at that moment and does not follow later size changes.
			drawer.DrawerWidth = Application.Current.MainPage.Width - 100;
			BindingContext = _vm = new AP_TaskDrawerViewModel();
		}

		protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnAppearing();
        }
		
		/// <summary>
		/// Flips the state, so this handler both opens and closes the drawer.
		/// </summary>
		void Open_Drawer(object sender, EventArgs e) => drawer.IsDrawerOpened = !drawer.IsDrawerOpened;

		void Close_Drawer(object sender, EventArgs e) => drawer.IsDrawerOpened = false;
	}
}

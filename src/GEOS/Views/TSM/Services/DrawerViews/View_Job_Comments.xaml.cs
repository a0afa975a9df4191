/*
 * Shows a job's comments through a view model built from the constructor arguments, with a filter
 * drawer toggled by "TSM_OpenFilterDrawer" messages sent by ServicesDrawerViewModel.
 */
using GEOS.ViewModels.TSM.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DevExpress.XamarinForms.Navigation.DrawerView;

namespace GEOS.Views.TSM.Services.DrawerViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class View_Job_Comments : ContentView, INotifyPropertyChanged
	{
		private ViewModels.TSM.Services.View_Comments_ViewModel _vm = null;

		public View_Job_Comments(string code, string plant, int userID, List<Models.TSM.Orders.UserComment_FindService> userComments)
		{
			InitializeComponent();

			// The drawer width is set once from the main page width, e.g. 500 gives 400.
			drawer_changeLogFilter.DrawerWidth = Application.Current.MainPage.Width - 100;

			this.BindingContext = _vm = new View_Comments_ViewModel(code, plant, userID, userComments);

			MessagingCenter.Subscribe<ServicesDrawerViewModel>(this, "TSM_OpenFilterDrawer", (s) =>
			{
				Open_FiltersDrawer();
			});
		}

		void Open_FiltersDrawer()
		{
			// Each message flips the drawer only when all three conditions hold; otherwise it is
			// ignored.
			if (_vm.HaveComments == true && _vm.PermissionToOpenFilter == true && _vm.HasErrorDates == false)
			{
				drawer_changeLogFilter.IsDrawerOpened = !drawer_changeLogFilter.IsDrawerOpened;
			}
		}

		/// <summary>
		/// Closes the drawer without checking the view model's conditions.
		/// </summary>
		void Close_FiltersDrawer(object sender, EventArgs e)
		{
			drawer_changeLogFilter.IsDrawerOpened = false;
		}
	}
}

/*
 * Shows the given dates in a popup list and, when Send is pressed, closes the popup and then has
 * the shared view model send multiple attendances. Close only dismisses the popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAddMultiAttendances : Rg.Plugins.Popup.Pages.PopupPage
    {
        ViewModels.HRM.Attendances.AddAttendanceViewModel ViewModel;

        public PopUpAddMultiAttendances(ViewModels.HRM.Attendances.AddAttendanceViewModel _vm, List<string> datesList)
        {
            InitializeComponent();
            datesListView.ItemsSource = datesList;
            ViewModel = _vm;
        }

        /// <summary>
        /// Does nothing while the view model is busy. The popup is closed before the send is
        /// awaited.
        /// </summary>
        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.IsBusy)
            {
                await PopupNavigation.Instance.PopAsync();
                await ViewModel.SendMultiAttendaces();
            }
        }

        private void CloseButton_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        private void datesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at once keeps the tapped row from staying highlighted.
            datesListView.SelectedItem = null;
        }
    }
}

/*
 * A popup that builds a view model from the offered reports, selected expense ids and date range,
 * binds to it, and hands sending to that view model; closing pops it from the popup stack with
 * animation.
 */
using GEOS.ViewModels.HRM.Expenses;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpExportExpensesToReport
    {
        private PopToExportExpensesVM _vm;

        public PopUpExportExpensesToReport(List<ReportModel> AvailableReports, List<int> expensesSelected, DateTime maxDate, DateTime minDate)
        {
            InitializeComponent();

            // The same instance is kept in the field so the send handler acts on the state the
            // bindings edit.
            BindingContext = _vm = new PopToExportExpensesVM(AvailableReports, expensesSelected, maxDate, minDate);
        }

        private void CloseButton_Tapped(object sender, EventArgs e)
        {
            // The pop is animated and its task is not awaited.
            PopupNavigation.Instance.PopAsync(true);
        }

        private void SendButton_Clicked(object sender, EventArgs e)
        {
            _vm.PerformSendExpensesToReport();
        }
    }
}

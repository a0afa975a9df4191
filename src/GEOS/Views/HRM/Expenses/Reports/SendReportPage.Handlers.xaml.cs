/*
 * Code-behind that binds a new SendReportViewModel and forwards appearance, search text changes
 * and button clicks to it.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class SendReportPage : ContentPage
    {
        SendReportViewModel _vm;
        public SendReportPage()
        {
            InitializeComponent();
            // Keeping the same instance in _vm lets the handlers reach the bound view model.
            BindingContext = _vm = new SendReportViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
        protected void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Each click passes signature to the view model.
            _vm.GetSignature(signature);
        }
    }
}

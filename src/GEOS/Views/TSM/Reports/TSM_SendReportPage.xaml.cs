/*
 * Page that binds itself to a new send-report view model, tells it when the page appears, and
 * hands it the signature element when the button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using GEOS.ViewModels.TSM.Reports;
using GEOS.Services;
using Acr.UserDialogs;
using Plugin.XamarinFormsSaveOpenPDFPackage;



namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class TSM_SendReportPage : ContentPage
    {
        TSM_SendReportViewModel _vm;

        public TSM_SendReportPage()
        {
            InitializeComponent();

            // Keeping the bound instance in _vm lets the later handlers call the same view model
            // the bindings use.
            BindingContext = _vm = new TSM_SendReportViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
        
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Passes the signature element itself to the view model.
            _vm.GetSignature(signature);
        }
    }
}

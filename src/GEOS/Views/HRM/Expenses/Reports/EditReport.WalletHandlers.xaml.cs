/*
 * Code-behind for the expense report editing page, which forwards lifecycle events, button presses
 * and back navigation to a single view model that also serves as the page's binding context. On
 * Android, plus and minus presses also return keyboard focus to the newvalue entry after a short
 * delay.
 */
using System;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport : ContentPage
    {
        private EditReportViewModel _vm;

        public EditReport()
        {
            InitializeComponent();
            BindingContext = _vm = new EditReportViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        void PlusButton_Clicked(object sender, EventArgs e)
        {
            _vm.PerformPlusPressed();
            if (Device.RuntimePlatform == "Android")
            {
                // Runs on a pool thread so the 300 ms wait in Focus does not block the UI.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await Focus();
                });
            }
        }

        void MinusButton_Clicked(object sender, EventArgs e)
        {
            _vm.PerformMinusPressed();
            if (Device.RuntimePlatform == "Android")
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await Focus();
                });
            }
        }

        private async System.Threading.Tasks.Task Focus()
        {
            System.Threading.Thread.Sleep(300);
            // Focus must run on the main thread, so it is marshalled back there after the wait.
            Device.BeginInvokeOnMainThread(() => newvalue.Focus());
        }

        private void CloseImageButton_Clicked(object sender, EventArgs e)
        {
            // The entry is unfocused before the wallet popup flag is cleared.
            newvalue.Unfocus();
            _vm.WalletPopUp = false;
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            _vm.PerformBackButtonPressed();
            // Returning true stops the platform's default back navigation, leaving it to the view
            // model.
            return true;
        }
    }
}

/*
 * Shows a barcode scanner in a popup that scans from construction until the close handler or the
 * first scan result switches it off. On a scan it vibrates, closes the popup, shows a confirmation
 * toast, and then publishes the scanned text through MessagingCenter under "ScanResultText" for
 * any subscriber.
 */
using GEOS.Resources;
using System;
using System.Drawing;
using ZXing;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace GEOS.Views.WMS.Articles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerPopup_BarCode : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ScannerPopup_BarCode()
        {
            InitializeComponent();

            // Scanning is switched on right after the XAML is loaded, so the popup scans as soon
            // as it opens.
            scanner.IsScanning = true;
        }

        private void ClosePopUp(object sender, EventArgs e)
        {
            if (scanner.IsScanning)
            {
                scanner.IsScanning = false;
            }

            PopupNavigation.Instance.PopAsync();
        }

        async private void ZXingScannerView_OnScanResult(Result result)
        {
            /** Vibrate on scan. **/
            Vibration.Vibrate(150);

            /** Stop scanning. **/
            scanner.IsScanning = false;

            // Awaiting the pop means the toast and the message are sent only after the popup has
            // closed.
            await PopupNavigation.Instance.PopAsync();

            /** Toast with 1.5 seconds duration. **/
            var toastConfig = new ToastConfig(AppResources.CodeScanned)
            {
                BackgroundColor = System.Drawing.Color.Green,
                MessageTextColor = System.Drawing.Color.White,
                Position = ToastPosition.Bottom,
                Duration = TimeSpan.FromSeconds(1.5)
            };

            UserDialogs.Instance.Toast(toastConfig);

            /** Send result code to subscribers. **/
            MessagingCenter.Send(result.Text, "ScanResultText");
        }
    }
}

/*
 * Reads a QR code in a popup and, when it holds a fixed URL prefix followed by a query with
 * non-empty plant and sn values, navigates the Shell to the TSM drawer page with them as route
 * parameters. The constructor sizes the popup and starts the camera; the scan handler stops
 * scanning, closes the popup, then parses the text on the main thread. Every failed check or
 * thrown exception ends in one invalid-code alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace GEOS.Views.TSM.QRModule {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerPopup_QRCode : PopupPage {
        public ScannerPopup_QRCode() {
            InitializeComponent();

            // The popup is a square 80% of the main page width, so a 400-unit-wide page gives 320
            // by 320.
            popup.HeightRequest = Application.Current.MainPage.Width * .8;
            popup.WidthRequest = Application.Current.MainPage.Width * .8;

            scanner.IsScanning = true;
        }

        void ClosePopUp(System.Object sender, System.EventArgs e) {

            // Scanning is stopped before the popup is popped so the camera does not keep running
            // after close.
            if (scanner.IsScanning) {
                scanner.IsScanning = false;
            }

            PopupNavigation.Instance.PopAsync();
        }

        async void ZXingScannerView_OnScanResult(ZXing.Result result) {
            Vibration.Vibrate(150);

            // The popup is closed before parsing, so the alert or navigation appears over the
            // underlying page.
            scanner.IsScanning = false;
            await PopupNavigation.Instance.PopAsync();

            // The lambda captures this flag; each failing branch sets it and the finally block
            // reads it.
            bool error = false;
            Device.BeginInvokeOnMainThread(async () => {
                try {
                    if (result != null && !string.IsNullOrEmpty(result.Text)) {
                        string text = result.Text;
                        var testText = string.Empty;
                        if (text.StartsWith("https://ecos.teltarex.com?")) {
                            testText = text.Substring("https://ecos.teltarex.com?".Length);
                            // This is a substring test only; if either key is absent, the
                            // dictionary lookups below throw and the catch turns that into the
                            // error alert.
                            if (testText.Contains("plant") && testText.Contains("sn")) {
                                // For example, "plant=A1&sn=42" becomes {plant: A1, sn: 42}; a
                                // repeated key or a pair without '=' throws and is caught.
                                string[] parameters = testText.Split('&');
                                Dictionary<string, string> parametersDict = new Dictionary<string, string>();

                                for (int i = 0; i < parameters.Length; i++) {
                                    string[] v = parameters[i].Split('=');
                                    parametersDict.Add(v[0], v[1]);
                                }

                                string plant = string.Empty;
                                string sn = string.Empty;

                                if (!string.IsNullOrEmpty(parametersDict["plant"]) && !string.IsNullOrEmpty(parametersDict["sn"])) {
                                    plant = parametersDict["plant"];
                                    sn = parametersDict["sn"];

                                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                                    // The short delay gives the loading dialog time to appear
                                    // before navigation starts.
                                    await Task.Delay(100);

                                    await Shell.Current.GoToAsync("ModuleTSM_DrawerPage?Plant=" + parametersDict["plant"] +
                                                                            "&SerialNumber=" + parametersDict["sn"]);
                                } else {
                                    error = true;
                                }
                            } else {
                                error = true;
                            }
                        } else {
                            error = true;
                        }
                    } else {
                        error = true;
                    }
                }
                catch (Exception ex) {
                    // The exception is reported to App Center and then handled as an invalid code.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    error = true;
                } finally {
                    if (error) {
                        await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error,
                                                        GEOS.Resources.AppResources.InvalidQRCode,
                                                        GEOS.Resources.AppResources.Ok);
                    }
                }
            });
        }
    }
}

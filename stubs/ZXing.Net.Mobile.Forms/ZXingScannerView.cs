// Stands in for ZXing.Net.Mobile.Forms (not served here): ZXingScannerView, the camera view that
// reads codes while IsScanning is on and raises OnScanResult for each code read. The phone's
// camera (ZXing.Mobile.PhoneCamera) hands it the codes the user scans.
using System.Text;
using ZXing.Mobile;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay);

        public ZXingScannerView()
        {
            PhoneCamera.Add(this);
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>
        /// Reads CODE as a QR code and gives it to OnScanResult.
        /// </summary>
        internal void Read(string code)
        {
            var result = new Result(code, Encoding.UTF8.GetBytes(code), new ResultPoint[0], BarcodeFormat.QR_CODE);
            OnScanResult?.Invoke(result);
        }
    }
}

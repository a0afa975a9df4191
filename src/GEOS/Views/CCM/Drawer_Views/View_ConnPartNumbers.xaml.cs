/*
 * Shows a given list of part numbers in a data grid and lets the user copy a reference by tapping
 * its cell. A tap on the Reference column puts that cell's display text on the clipboard, then
 * shows a two-second toast at the top.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using GEOS.Models.CCM;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM.Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_ConnPartNumbers : ContentView
    {
        public View_ConnPartNumbers(List<PartNumber> partNumbers)
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates grid_partNumbers.
            grid_partNumbers.ItemsSource = partNumbers;
        }

        private void CoppyCommand_Tapped(object sender, DataGridGestureEventArgs e)
        {
            // Taps that hit no row, or hit any column other than Reference, do nothing.
            if (e.Item != null)
            {
                if (e.FieldName == "Reference")
                {
                    CoppyText(grid_partNumbers.GetCellDisplayText(e.RowHandle, e.FieldName));
                }
            }
        }

        private async void CoppyText(string text)
        {
            // Null or empty cell text shows no toast.
            if (!string.IsNullOrEmpty(text))
            {
                // The toast appears only after the clipboard write finishes.
                await Clipboard.SetTextAsync(text);
                var toastColor = Color.FromHex("#4f9fd8");
                var config = new ToastConfig($"'{text}' {GEOS.Resources.AppResources.Copied}")
                {
                    BackgroundColor = (System.Drawing.Color)toastColor,
                    MessageTextColor = (System.Drawing.Color)Color.White,
                    Position = ToastPosition.Top,
                    Duration = System.TimeSpan.FromSeconds(2)
                };

                UserDialogs.Instance.Toast(config);
            }

        }
    }
}

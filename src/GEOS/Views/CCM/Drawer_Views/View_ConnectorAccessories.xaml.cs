/*
 * Shows a list of accessories in a grid and lets the user tap a Reference cell to copy its
 * displayed text to the clipboard, confirmed by a brief toast. The constructor binds the list, and
 * the tap handler passes the cell text on to the copy routine.
 */
using GEOS.Models.CCM;
using DevExpress.XamarinForms.DataGrid;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using GEOS.Resources;

namespace GEOS.Views.CCM.Drawer_Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class View_ConnectorAccessories : ContentView {
		/// <summary>
		/// The grid only exists after InitializeComponent, so the items source is set after that
		/// call.
		/// </summary>
		public View_ConnectorAccessories(List<Accessory> accessories) {
			InitializeComponent();
            grid_accessories.ItemsSource = accessories;
		}
		// Métodos
		private void CoppyCommand_Tapped(object sender, DataGridGestureEventArgs e) {
			// Only taps on the Reference column that carry a row item copy anything; other taps do
			// nothing.
			if (e.Item != null && e.FieldName == "Reference") {
                CoppyText(grid_accessories.GetCellDisplayText(e.RowHandle, e.FieldName));
			}
		}
        async private void CoppyText(string text) {
            // Copiar
            if (string.IsNullOrEmpty(text))
                return;
            // The toast is built only after the clipboard write completes.
            await Clipboard.SetTextAsync(text);

            // Color
            Color color = Color.FromHex("#4f9fd8");
            
            // The message is the copied text in single quotes followed by the localized "copied"
            // string.
            var toastConfig = new ToastConfig($"'{text}' {AppResources.Copied}") {
                BackgroundColor = color,
                MessageTextColor = Color.White,
                Position = ToastPosition.Top,
                Duration = System.TimeSpan.FromSeconds(2),
            };
            
            UserDialogs.Instance.Toast(toastConfig);
        }
	}
}

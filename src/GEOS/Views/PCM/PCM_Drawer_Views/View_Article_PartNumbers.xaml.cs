/*
 * Shows a grid of supplier part numbers and copies a tapped part number to the clipboard,
 * confirming it with a short toast. The constructor filters the supplied list once and binds the
 * result to the grid. Taps flow from the gesture handler to the copy routine.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using GEOS.Models.PCM;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_PartNumbers : ContentView
    {
        List<SupplierArticle> SuppliersToDisplay { get; set; }
        public View_Article_PartNumbers(List<SupplierArticle> Suppliers_Article)
        {
            InitializeComponent();
            SuppliersToDisplay = new List<SupplierArticle>();
            foreach (SupplierArticle suppArticle in Suppliers_Article)
            {
                // Entries lacking either a group or a part number are dropped.
                if (!string.IsNullOrEmpty(suppArticle.Group) && !string.IsNullOrEmpty(suppArticle.PartNumber))
                {
                    // Keeps the first entry per part number, compared case-sensitively, so two
                    // suppliers both listing "A-1" give one row, the earlier one.
                    if (!SuppliersToDisplay.Exists(supp => supp.PartNumber.Equals(suppArticle.PartNumber)))
                    {
                        SuppliersToDisplay.Add(suppArticle);
                    }
                }
            }
            grid_partNumbers.ItemsSource = SuppliersToDisplay;
        }

        void CoppyCommand_Tapped(object sender, DataGridGestureEventArgs e)
        {
            // Taps on other columns, or on rows without an item, do nothing.
            if (e.Item != null && e.FieldName == "PartNumber")
            {
                // Copies the text the cell displays rather than the raw bound value.
                CoppyText(grid_partNumbers.GetCellDisplayText(e.RowHandle, e.FieldName));
            };
        }

        async void CoppyText(string text)
        {
            if (!string.IsNullOrEmpty(text)) // Copy only if there is a text to copy 
            {
                // The toast is shown only after the clipboard write finishes.
                await Clipboard.SetTextAsync(text);

                // Compose toast for the notification to the user
                Color color = Color.FromHex("#4f9fd8");
                // The message quotes the copied text, then the resource's copied wording.
                ToastConfig toastConfig = new ToastConfig($"'{text}' {GEOS.Resources.AppResources.Copied}")
                {
                    BackgroundColor = (System.Drawing.Color)color,
                    MessageTextColor = (System.Drawing.Color)Color.White,
                    Position = ToastPosition.Bottom,
                    Duration = TimeSpan.FromSeconds(2)
                };
                UserDialogs.Instance.Toast(toastConfig);
            }
        }
    }
}

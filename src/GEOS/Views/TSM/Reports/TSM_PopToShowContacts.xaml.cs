/*
 * Popup page that binds to the send-report view model it is given and passes its search bar text
 * changes to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.Reports;
using GEOS.Models;

using Rg.Plugins.Popup.Extensions;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_PopToShowContacts : Rg.Plugins.Popup.Pages.PopupPage
    {

        TSM_SendReportViewModel viewmodel;
        public TSM_PopToShowContacts(TSM_SendReportViewModel _vm)
        {
            InitializeComponent();
            // One instance serves as both binding context and handler target, so the XAML bindings
            // and the search logic share its state.
            this.BindingContext = viewmodel = _vm;
        }

        /// <summary>
        /// Ricerca utente
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sender and arguments pass through unchanged; the search work happens in the view
            // model.
            viewmodel.SearchBar_TextChanged(sender, e);
        }

    }
}

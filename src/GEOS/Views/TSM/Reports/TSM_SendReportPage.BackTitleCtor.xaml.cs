/*
 * Builds the send-report page from its compiled XAML and sets the text of the back button leading
 * back to it.
 */
using GEOS.Services.IPTSM;
using GEOS.ViewModels.TSM.Reports;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_SendReportPage : ContentPage
    {
        public TSM_SendReportPage ()
		{
			InitializeComponent ();

            // The title shows on the back button of pages pushed after this one, not on this page
            // itself.
            NavigationPage.SetBackButtonTitle(this, UIViewConverter.LanguageResource("TitleSendReport"));
        }
	}
}

/*
 * Backs a XAML-defined Xamarin.Forms page, compiled at build time, adding no behavior beyond
 * loading its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.ViewModels.HRM.Expenses.Reports;
using GEOS.Services;
using ZXing.Net.Mobile.Forms;
using ZXing.Common;
using ZXing;
using static GEOS.Services.RestCalls;
using GEOS.Models;
using GEOS.Popups.GeneralPopUps;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using DevExpress.XamarinForms.Scheduler;
using Diacritics.Extensions;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport : ContentPage
    {
        public EditReport()
        {
            // Builds the controls declared in the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}

using DevExpress.XamarinForms.Grid;
using FFImageLoading.Forms;
using GEOS.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Controls;
using Xamarin.Essentials;
using SignaturePad.Forms;
using Settings = GEOS.Services.Settings;
using GEOS.Services.Sqlite;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Enums;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using Point = Xamarin.Forms.Point;
using DevExpress.XamarinForms.Charts;
using DevExpress.XamarinForms.Editors;
using GEOS.Helpers;
using GEOS.Models;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsManager : ContentPage
    {
    }
}

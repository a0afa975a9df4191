using Plugin.XamarinFormsSaveOpenPDFPackage;
using GEOS.Entities;
using GEOS.Models;
using GEOS.Services;
using GEOS.Resources;
using GEOS.ViewModels.HRM.Expenses;
using GEOS.Views.Attendance;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Entities.HRM;
using Xamarin.Forms.PlatformConfiguration;
using GEOS.Views.HRM.Hiring.Supply;
using System.Net.Http;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using SkiaSharp;
using GEOS.Resources.Helpers;
using Newtonsoft.Json;
using System.Dynamic;
using Microsoft.AppCenter.Crashes;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchExpensesPage : ContentPage
    {
        

    }
}

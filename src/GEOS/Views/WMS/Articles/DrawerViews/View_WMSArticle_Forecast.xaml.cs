/*
 * Displays the forecast list passed to the constructor in a data grid inside a content view.
 */
using DevExpress.Utils;
using DevExpress.XamarinForms.DataGrid;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Models.WMS;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_WMSArticle_Forecast : ContentView
    {
        public View_WMSArticle_Forecast(List<Forecast> forecast)
        {
            InitializeComponent();

            // Set after InitializeComponent, because grid_forecast exists only once the XAML has
            // been loaded.
            grid_forecast.ItemsSource = forecast;
        }
    }
}

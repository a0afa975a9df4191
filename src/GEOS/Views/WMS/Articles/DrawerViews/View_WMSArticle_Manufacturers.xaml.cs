/*
 * Displays a caller-supplied manufacturer list by binding it as the XAML grid's item source.
 */
using GEOS.Models.WMS;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_WMSArticle_Manufacturers : ContentView
    {
        public View_WMSArticle_Manufacturers(List<Manufacturer> manufacturers)
        {
            // Creates grid_manufacturers from the XAML, so it must run before the ItemsSource
            // assignment.
            InitializeComponent();

            // Default values
            grid_manufacturers.ItemsSource = manufacturers;
        }
    }
}

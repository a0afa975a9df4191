/*
 * Collapses a list of stock samples into one row per plant by summing their quantities, marks
 * plants whose total is zero in bold red, and shows the rows in a grid sorted by the source-plant
 * flag.
 */
using DevExpress.XamarinForms.DataGrid;
using GEOS.Models.CCM;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM.Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_ConnectorStock : ContentView
    {
        /// <summary>
        /// Holds one entry per distinct Plant; each entry is one of the caller's own sample
        /// objects, not a copy.
        /// </summary>
        List<GEOS.Models.CCM.Samples> StockItems = new List<GEOS.Models.CCM.Samples>();
        public View_ConnectorStock(List<GEOS.Models.CCM.Samples> stock)
        {
            InitializeComponent();
            if (stock != null)
            {
                foreach (var item in stock)
                {
                    // Linear search of the rows kept so far; for example, samples A:5, B:0, A:3
                    // give rows A:8 and B:0.
                    bool isPresents = false;
                    foreach (var item2 in StockItems)
                    {
                        if (item2.Plant.Equals(item.Plant))
                        {
                            // Adds into the first sample kept for this plant, so that object in
                            // the caller's list now carries the total.
                            item2.Quantity += item.Quantity;
                            isPresents = true;
                            break;
                        }
                    }
                    if (!isPresents)
                    {
                        StockItems.Add(item);
                    }
                }
                // Runs after merging so the style reflects the plant total rather than a single
                // sample.
                foreach (var item in StockItems)
                {
                    if (item.Quantity == 0)
                    {
                        item.FontAttribute = FontAttributes.Bold;
                        item.FontColor = "#FF0000";
                    }
                    else
                    {
                        item.FontAttribute = FontAttributes.None;
                        item.FontColor = "#000000";
                    }
                }
            }
            // The grid source stays unset when the input is null or empty.
            if (StockItems.Count > 0) grid_stock.ItemsSource = StockItems.OrderBy(x => x.FlagPlantSource);
        }
    }
}

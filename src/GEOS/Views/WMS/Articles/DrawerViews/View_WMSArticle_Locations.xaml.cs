/*
 * Merges the given locations by name, adding each duplicate's quantity to the first entry with
 * that name, colours each merged row red when its total is zero, and binds the list to the grid;
 * an empty input leaves the grid unbound.
 */
using GEOS.Models.WMS;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles.DrawerViews
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_WMSArticle_Locations : ContentView
    {
        List<WMS_Location> LocationsToDisplay = new List<WMS_Location>();

        public View_WMSArticle_Locations(List<WMS_Location> locations)
        {
            InitializeComponent();
            if (locations.Count>0)
            {
                foreach (WMS_Location loc in locations)
                {
                    // Names match case-sensitively, so A(3) then A(2) becomes a single A row of 5.
                    WMS_Location existingLoc = LocationsToDisplay.Where(l => l.Name.Equals(loc.Name)).FirstOrDefault();
                    if(existingLoc == null)
                    {
                        LocationsToDisplay.Add(loc);
                    }
                    else
                    {
                        existingLoc.Quantity += loc.Quantity;
                    }
                }

                foreach (WMS_Location loc in LocationsToDisplay)
                {
                    // This runs after merging so the colour reflects the summed total rather than
                    // one entry.
                    loc.FontColor = loc.Quantity == 0 ? "#F00" : "#000";
                }
                grid_locations.ItemsSource = LocationsToDisplay;
            }
        }
    }
}

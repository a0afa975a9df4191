/*
 * Shows an article's prices as cards, leaving out those whose price list type is "BPL". Each card
 * gets the amount followed by the currency symbol, its scope fields marked visible unless they are
 * "<All>", and a flag image name looked up by country name. The view then binds to itself.
 */
using GEOS.Models.PCM;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_SpecialPrices : ContentView
    {
        public List<ArticlePriceCard> ArticlePriceCards { get; set; }
        public View_Article_SpecialPrices(List<Models.PCM.Price> pricesList, Models.CountriesResponse countriesResponse)
        {
            InitializeComponent();

            // An amount of 12.5 with symbol "€" displays as "12.5€". If no country name matches,
            // the code is null and the flag becomes "flag_.png".
            ArticlePriceCards = pricesList.Where(p => p.PriceList.Type != "BPL").Select(p => new ArticlePriceCard()
            {
                PriceToDisplay = p.Amount.ToString() + p.Currency.Symbol,
                Group = p.Group,
                Country = p.Country,
                Plant = p.Plant,
                Region = p.Region,
                CountryVisible = !p.Country.Equals("<All>"),
                RegionVisible = !p.Region.Equals("<All>"),
                PlantVisible = !p.Plant.Equals("<All>"),
                CountryFlag = $"flag_{countriesResponse.Countries.Where(c => c.Name.Equals(p.Country)).Select(c => c.Code).FirstOrDefault()}.png"
               
            }).ToList();
            // This is set after the list is filled because the auto-property raises no change
            // notice, so bindings must read it once it is complete.
            BindingContext = this;
        }
    }
}

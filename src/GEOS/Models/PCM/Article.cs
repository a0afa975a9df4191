/*
 * Plain property bags for article pricing: a SalePrice pairs one ArticleToPrice with its list of
 * Price entries, and each Price ties an amount and Currency to a PriceList plus a group, region,
 * country and plant scope. ArticlePriceResponse wraps a list of SalePrice with a success flag,
 * company, terms and an Error. ArticlePriceCard holds only strings and visibility flags, so
 * anything shown from a Price has to be formatted into it first.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
    public class ArticlePriceCard
    {
        public string Group { get; set; }
        public string Region { get; set; }
        /// <summary>
        /// Each visibility flag is set on its own and is not derived from its matching text.
        /// </summary>
        public bool RegionVisible { get; set; }
        public string PriceToDisplay { get; set; }
        public string Country { get; set; }
        public string CountryFlag { get; set; }
        public bool CountryVisible { get; set; }
        public string Plant { get; set; }
        public bool PlantVisible { get; set; }
    }

    public class ArticlePriceResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<SalePrice> SalePrices { get; set; }
        public Error error { get; set; }
    }

    public class SalePrice
    {
        public ArticleToPrice Article { get; set; }
        public List<Price> Prices { get; set; }
    }

    public class ArticleToPrice
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }
    }

    public class Price
    {
        public PriceList PriceList { get; set; }
        public string Group { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string Plant { get; set; }
        public double Amount { get; set; }
        public Currency Currency { get; set; }
    }

    public class PriceList
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
    }
}

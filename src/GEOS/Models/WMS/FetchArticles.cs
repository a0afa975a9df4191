/*
 * Shapes the replies of the article calls in the warehouse code. FindArticleResponse carries
 * WMS_FoundArticle entries, the full shape with family, size, weight, replacement, components,
 * links, manufacturers, locations and forecast. WMS_ArticlesResponse carries the lighter
 * WMS_Article. The alias at the top makes WMS_FoundArticle.Type the TSM Type class, whatever other
 * Type the imported namespaces hold.
 */
using System.Collections.Generic;
using GEOS.Models.PCM;
using Xamarin.Forms;
using GEOS.Models.WMS;
using Type = GEOS.Models.TSM.Type;

namespace GEOS.Models.WMS
{
    #region FindArticle
    /// <summary>
    /// Same success, company, terms and error envelope as the other replies, here listing
    /// WMS_FoundArticle entries.
    /// </summary>
    public class FindArticleResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<WMS_FoundArticle> Articles { get; set; }
        public Error error { get; set; }
    }
    #endregion

    #region FetchArticle / FetchArticles

    // Used by the response of WebService call "WMS_FetchArticle"
    public class WMS_ArticlesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<WMS_Article> Articles { get; set; }
        public Error error { get; set; }
    }

    public class WMS_Article
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public WMS_Category Category { get; set; }
        /// <summary>
        /// Type is a plain string here, while WMS_FoundArticle.Type is a TSM Type object.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// IsObsolete is an int, not a bool, as received.
        /// </summary>
        public int IsObsolete { get; set; }
        public int Quantity { get; set; }
        public int MinQuantity { get; set; }
        /// <summary>
        /// Nothing here keeps MinQuantity at or below MaxQuantity, or Quantity between them.
        /// </summary>
        public int MaxQuantity { get; set; }

        // Extra
        public ImageSource MainImageToDisplay { get; set; }
        /// <summary>
        /// IsNotActive and StockColor are display fields; nothing in the class derives them from
        /// IsObsolete or the quantities.
        /// </summary>
        public bool IsNotActive { get; set; }
        public string StockColor { get; set; }
    }

    public class WMS_FoundArticle
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public WMS_Category Category { get; set; }
        public Type Type { get; set; }
        public WMS_Family Family { get; set; }
        /// <summary>
        /// Size is the centimetre Size class below, in doubles.
        /// </summary>
        public Size Size { get; set; }
        public double Weight { get; set; }
        public int IsObsolete { get; set; }
        public Replacement Replacement { get; set; }
        public int Quantity { get; set; }
        public int MinQuantity { get; set; }
        public int MaxQuantity { get; set; }
        /// <summary>
        /// LockedQuantity is a separate count next to Quantity; the class does not subtract it.
        /// </summary>
        public int LockedQuantity { get; set; }
        public List<WMS_Component> Components { get; set; }
        public List<WMS_Link> Links { get; set; }
        public List<Manufacturer> Manufacturers { get; set; }
        public List<WMS_Location> Locations { get; set; }
        /// <summary>
        /// Each of these lists stays null when the reply leaves it out, so iterating them needs a
        /// null check first.
        /// </summary>
        public List<Forecast> Forecast { get; set; }
    }

    public class WMS_Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
    }

    public class WMS_Family
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
    }

    public class WMS_Component
    {
        public string Reference { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> DescriptionI18N { get; set; }
        /// <summary>
        /// Component quantity is text, unlike the int quantities of the article itself.
        /// </summary>
        public string Quantity { get; set; }
    }

    public class WMS_Link
    {
        public string Reference { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> DescriptionI18N { get; set; }
        /// <summary>
        /// DescriptionToDisplay below is not derived from Description or DescriptionI18N here.
        /// </summary>
        public string LinkType { get; set; }

        // Extra
        public string DescriptionToDisplay { get; set; }
    }

    public class Manufacturer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CountryManufacturer Country { get; set; }
    }

    /// <summary>
    /// A manufacturer's country; FlagSource is set by the app from Iso2.
    /// </summary>
    public class CountryManufacturer
    {
        public string Name { get; set; }
        public string Iso2 { get; set; }

        // Extra
        public string FlagSource { get; set; }
    }

    /// <summary>
    /// Article size, in centimetres.
    /// </summary>
    public class Size
    {
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class WMS_Location
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// SerialNumbers is typed object, so whatever shape the reply gives is kept loosely typed
        /// and has to be cast or inspected before use.
        /// </summary>
        public object SerialNumbers { get; set; }
        /// <summary>
        /// ReceptionDate is text as received.
        /// </summary>
        public string ReceptionDate { get; set; }

        // Extra
        public string FontColor { get; set; }
    }
    #endregion
}

/*
 * Describes a full article record and the envelope that returns a list of them. Article nests a
 * category, a replacement, images, attachments, suppliers, linked mandatory, suggested and
 * incompatible articles, components and a SalePrice from the pricing models. Four display members
 * at the end are not filled by anything in these classes. Many flag and quantity values, such as
 * ShareWithCustomer, MinQtyForSale and IsSparePartOnly, are held as strings, so callers must parse
 * them before comparing or counting.
 */
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
    public class ArticlesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<Article> Articles { get; set; }
        public Error error { get; set; }
    }

    public class Article
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public List<CustomTariffNumber> CustomTariffNumbers { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Maps a key to a translated name; NameTranslatedToDisplay is a separate field and is not
        /// computed from this dictionary here.
        /// </summary>
        public Dictionary<string, string> NameI18N { get; set; }
        public string HTMLDescription { get; set; }
        public Dictionary<string, string> HTMLDescriptionI18N { get; set; }
        public CategoryArticle Category { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public Replacement Replacement { get; set; }
        public string ShareWithCustomer { get; set; }
        /// <summary>
        /// Min and max sale quantities are strings, not numbers, so an empty or non-numeric value
        /// must be handled by whoever parses them.
        /// </summary>
        public string MinQtyForSale { get; set; }
        public string MaxQtyForSale { get; set; }
        public string IsSparePartOnly { get; set; }
        public List<ImageArticle> Images { get; set; }
        public List<AttachmentArticle> Attachments { get; set; }
        public List<SupplierArticle> Suppliers { get; set; }
        public List<MandatoryArticle> MandatoryArticles { get; set; }
        public List<SuggestedArticle> SuggestedArticles { get; set; }
        public List<IncompatibleArticle> IncompatibleArticles { get; set; }
        public List<ComponentArticle> Components { get; set; }
        /// <summary>
        /// Reuses the pricing SalePrice type, so one article carries its own list of Price entries
        /// across price lists and scopes.
        /// </summary>
        public SalePrice ArticlePrices { get; set; }

        /// <summary>
        /// Display-only members: an ImageSource, preformatted price text, a chosen translation and
        /// an inactive flag, none of them kept in step with the data above.
        /// </summary>
        public Xamarin.Forms.ImageSource MainImageToDisplay { get; set; }
        public string PriceToDisplay { get; set; }
        public string NameTranslatedToDisplay { get; set; }
        public bool IsNotActive { get; set; }
    }

    public class ComponentArticle
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Component quantity is a double, unlike the string quantities used by the incompatible
        /// and mandatory links.
        /// </summary>
        public double Quantity { get; set; }
    }

    public class IncompatibleArticle
    {
        public string Reference { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Relationship and value are both strings; this class does not say how they combine into a
        /// rule.
        /// </summary>
        public string QuantityRelationship { get; set; }
        public string QuantityValue { get; set; }
    }

    public class SuggestedArticle
    {
        public string Reference { get; set; }
        public string Name { get; set; }
    }

    public class MandatoryArticle
    {
        public string Reference { get; set; }
        public string Name { get; set; }
        public string MinQuantity { get; set; }
        public string MaxQuantity { get; set; }
    }

    public class SupplierArticle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Website { get; set; }
        public string PartNumber { get; set; }
    }

    public class CategoryArticle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
    }

    public class AttachmentArticle
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string DisplayFileName { get; set; }
        public string Description { get; set; }
        public string ShareWithCustomer { get; set; }
    }

    public class CustomTariffNumber
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }

    public class Replacement
    {
        public int Id { get; set; }
        public string Reference { get; set; }
    }

    public class ImageArticle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayFileName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Integer position; any ordering of Images by it is left to the caller.
        /// </summary>
        public int Position { get; set; }
        public string ShareWithCustomer { get; set; }
    }

    /// <summary>
    /// Flat link record whose Category is a plain string, unlike the CategoryArticle object on
    /// Article.
    /// </summary>
    public class Article_Links
    {
        public string Reference { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
    }
}

using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.CCM
{
    /// <summary>
    /// Server envelope for a connector search (Common/Connectors/List).
    /// </summary>
    public class ConnectorsInfo
    {
        public bool success { get; set; }
        public List<Connector> Connectors { get; set; }
        public Error error { get; set; }
    }

    /// <summary>
    /// Connector of the catalogue with its images, part numbers, accessories, links, documents and
    /// stock samples. The display fields are filled by the app and never sent by the server.
    /// </summary>
    public class Connector
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public Family Family { get; set; }
        public Subfamily SubFamily { get; set; }
        public ColorClass Color { get; set; }
        public int Cavities { get; set; }
        public Gender Gender { get; set; }
        public bool Sealed { get; set; }
        public Status Status { get; set; }
        public string Remarks { get; set; }
        public Partner Partner { get; set; }
        public List<ImageClass> Images { get; set; }
        public List<PartNumber> PartNumbers { get; set; }
        public List<Accessory> Accessories { get; set; }
        public List<Link> Links { get; set; }
        public List<Document> Documents { get; set; }
        public List<Samples> Samples { get; set; }

        // Extra
        public ImageSource FirstImage { get; set; }
        public EnumeratedItem GenderProperties { get; set; }
        public bool IsCanceled { get; set; }
    }

    public class Family
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The connector that pairs with this one; only its reference is shown.
    /// </summary>
    public class Partner
    {
        public string Reference { get; set; }
    }

    /// <summary>
    /// An image file of a connector; Type tells its use (for instance COMMERCIAL or WINTESTEM).
    /// </summary>
    public class ImageClass
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string FileName { get; set; }
    }

    public class PartNumber
    {
        public string Reference { get; set; }
        public string Group { get; set; }
    }

    /// <summary>
    /// An accessory of the connector. Image points by Id into the connector's Images; ImageURL is
    /// built by the app from it.
    /// </summary>
    public class Accessory
    {
        public string Reference { get; set; }
        public Type Type { get; set; }
        public ColorClass Color { get; set; }
        public ImageClass Image { get; set; }

        // Extra
        public ImageSource ImageURL { get; set; }
    }

    /// <summary>
    /// A connector linked to this one. ImageURL is built by the app from Picture.
    /// </summary>
    public class Link
    {
        public string Reference { get; set; }
        public string LinkType { get; set; }
        public ColorClass Color { get; set; }
        public int Cavities { get; set; }
        public ImageClass Picture { get; set; }

        // Extra
        public ImageSource ImageURL { get; set; }
    }

    /// <summary>
    /// A document attached to the connector. ImageSource is the icon chosen by the app.
    /// </summary>
    public class Document
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
        public Owner Owner { get; set; }

        // Extra
        public string ImageSource { get; set; }
    }

    public class Owner
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// This Type shadows System.Type inside this namespace.
    /// </summary>
    public class Type
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Stock of the connector in one plant. The flag and font fields are set by the app.
    /// </summary>
    public class Samples
    {
        public string Plant { get; set; }
        public int Quantity { get; set; }

        // Extra
        public string FlagPlantSource { get; set; }
        public FontAttributes FontAttribute { get; set; }
        public string FontColor { get; set; }
    }
}

/*
 * Describes a TSM module as the fetch-modules reply delivers it, plus a small body for validation
 * comments. FetchModuleResponse wraps a list of TSModule. Each module hangs its template, type,
 * features, connector, drawing, order, work order, trackings and shipping off separate classes,
 * several of which nest further: a drawing has parts and components, an order has a customer and
 * POs, and a shipping has an address and country. Properties marked Extra or ending in ToDisplay
 * are plain settable fields with no logic, so they hold nothing until app code fills them after
 * deserialization.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using GEOS.Models.TSM;

namespace GEOS.Models.TSM
{
    /// <summary>
    /// With default serializer settings these lower-case names are written as the JSON keys
    /// unchanged, so renaming a property changes the payload.
    /// </summary>
    public class BodyToValidate
    {
        public string validator { get; set; }
        public List<CommentBody_toValidate> comments { get; set; }
    }


    /// <summary>
    /// Each comment in the validation body carries only its text.
    /// </summary>
    public class CommentBody_toValidate
    {
        public string body { get; set; }
    }

    /// <summary>
    /// Same envelope as the other replies (success, company, terms, error). Modules carries the
    /// payload and stays null when the reply has no such field.
    /// </summary>
    public class FetchModuleResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<TSModule> Modules { get; set; }
    }

    public class TSModule
    {
        public int Id { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Quantity is text here, unlike the int Quantity of Drawing_Part.
        /// </summary>
        public string Quantity { get; set; }
        public string Zone { get; set; }
        public Template Template { get; set; }
        /// <summary>
        /// Inside this namespace Type binds to the TSM Type class below, not System.Type, because
        /// types of the enclosing namespace are looked up before the file's using directives.
        /// </summary>
        public Type Type { get; set; }
        public List<Feature> Features { get; set; }
        /// <summary>
        /// The connector uses the Connector_QRModule shape, with family, subfamily, colour, gender
        /// and picture.
        /// </summary>
        public Connector_QRModule Connector { get; set; }
        public Drawing Drawing { get; set; }
        public Order Order { get; set; }
        public WorkOrder WorkOrder { get; set; }
        public List<ModuleTracking> Trackings { get; set; }
        public Shipping Shipping { get; set; }

        public string TeltarexSite { get; set; }
    }

    #region TSM_Component Class
    public partial class TSM_Component
    {
        public string Name { get; set; }
        public string Quantity { get; set; }
        public ComponentSize Size { get; set; }
        public TSM_Material Material { get; set; }
        /// <summary>
        /// MaterialTranslated is a separate text; nothing here derives it from Material.
        /// </summary>
        public string MaterialTranslated { get; set; }
        public TSM_SparePart SparePart { get; set; }

        // Extra
        public TextDecorations LinkToOpenWith { get; set; }

        /// <summary>
        /// DimensionsToDisplay is not computed from Size, so changing Size does not update it.
        /// </summary>
        public string DimensionsToDisplay { get; set; }
    }
    #endregion

    #region Class TSM_Component -> Reference containers
    public class TSM_SparePart
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string Alias { get; set; }
    }

    public class ComponentSize
    {
        /// <summary>
        /// Component sizes are ints, while WMS Size and SizeInCm use doubles, so values moved from
        /// those types need an explicit cast and lose any fraction.
        /// </summary>
        public int Length { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class TSM_Material
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    #endregion
    #region Order Class
    public class Order
    {
        public string Code { get; set; }
        /// <summary>
        /// Year, Rfq and the dates are kept as text exactly as received; nothing here parses them.
        /// </summary>
        public string Year { get; set; }
        public Customer Customer { get; set; }
        public string BusinessUnit { get; set; }
        public string Rfq { get; set; }
        public string RFQReception { get; set; }
        public string QuoteSentDate { get; set; }
        public string Category1 { get; set; }
        public string Category2 { get; set; }
        public string Project { get; set; }
        public string OEM { get; set; }

        // Extra
        public bool OEM_Visible { get; set; }
        /// <summary>
        /// OEM_Visible and OEM_Image sit next to the OEM text, but nothing here ties them to it, so
        /// each is set on its own.
        /// </summary>
        public ImageSource OEM_Image { get; set; }

        /// <summary>
        /// Each PO carries its own Customer, held apart from the order's Customer.
        /// </summary>
        public List<PO> PO { get; set; }
    }
    #endregion

    #region Drawing Class
    public class Drawing_Part
    {
        public string Reference { get; set; }
        public int Quantity { get; set; }
        public Category Category { get; set; }
        public Purpose Purpose { get; set; }
        public ImageSource ImageSource { get; set; }
    }

    public class Picture
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Picture.Type is a plain string, unlike the Type objects used by modules and articles.
        /// </summary>
        public string Type { get; set; }
        public ImageSource ImageSource { get; set; }
    }

    public class PO
    {
        public Customer Customer { get; set; }
        public string Code { get; set; }
        public string Date { get; set; }
        public string Type { get; set; }
    }

    public class Purpose
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
    }

    public class Revision
    {
        public string Number { get; set; }
        public string CreationDate { get; set; }
    }
    #endregion

    #region Shipping Class
    public class Shipping
    {
        public string Code { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// DateToDisplay is a separate field with no link to Date.
        /// </summary>
        public string DateToDisplay { get; set; }
        public string Agency { get; set; }
        public string TrackingNumber { get; set; }
        public Address Address { get; set; }
    }
    #endregion

    public class Stage
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
        public string Alias { get; set; }
    }

    public class Subfamily
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
    }

    public class Template
    {
        public int Id { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
    }

    #region Tracking Class
    public class ModuleTracking
    {
        public Stage Stage { get; set; }

        // Extra
        public string OpenDate { get; set; }
        /// <summary>
        /// The open, start and close dates arrive as strings; their ToDisplay counterparts at the
        /// end are separate fields that stay null until set.
        /// </summary>
        public string StartDate { get; set; }
        public string CloseDate { get; set; }

        public Operator Operator { get; set; }
        public string WorkingTime { get; set; }
        /// <summary>
        /// SuccessImage and BackGroundColor are not derived from Success here; all three are set
        /// independently.
        /// </summary>
        public bool Success { get; set; }
        public string SuccessImage { get; set; }
        public Color BackGroundColor { get; set; }

        //Extra Added
        public string OpenDateToDisplay { get; set; }
        public string StartDateToDisplay { get; set; }
        public string CloseDateToDisplay { get; set; }
        
    }
    #endregion

    #region Feature Class
    /// <summary>
    /// One feature of a module, as a translated name and its value.
    /// </summary>
    public class Feature
    {
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
        public string Value { get; set; }
    }
    #endregion

    #region Type Class
    /// <summary>
    /// Shared by TSModule and the WMS article code, which imports it under the alias Type.
    /// </summary>
    public class Type
    {
        public int Id { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
    }
    #endregion

    #region WorkOrder Class
    public class WorkOrder
    {
        public string Code { get; set; }
        public string Number { get; set; }
        public string Site { get; set; }
        public string DeliveryDate { get; set; }
    }
    #endregion

    /// <summary>
    /// Operator.LinkedEmployee binds to the TSM LinkedEmployee below, which has no Id, job
    /// description or shifts, not to the one in GEOS.Models.
    /// </summary>
    public class Operator
    {
        public string FullName { get; set; }
        public LinkedEmployee LinkedEmployee { get; set; }

        /// <summary>
        /// NameToDisplay and PhotoToDisplay are not derived from FullName or LinkedEmployee here.
        /// </summary>
        public string NameToDisplay { get; set; }
        public ImageSource PhotoToDisplay { get; set; }
    }


    /// <summary>
    /// A smaller twin of GEOS.Models.LinkedEmployee; code in this namespace that names
    /// LinkedEmployee gets this one.
    /// </summary>
    public class LinkedEmployee
    {
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A shipping address. ZipCode_City is built by the app from Zipcode and City.
    /// </summary>
    public class Address
    {
        public string Street { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public ShippingCountry Country { get; set; }

        // Extra
        public string ZipCode_City { get; set; }
    }

    public class ShippingCountry
    {
        public string Name { get; set; }
        public string Iso2 { get; set; }
        public string Flag { get; set; }
    }

    #region Connector_QRModule Class
    public class Connector_QRModule
    {
        public int Id { get; set; }
        public string TeltarexCode { get; set; }
        public string CustomerReference1 { get; set; }
        public string CustomerReference2 { get; set; }
        public Family Family { get; set; }
        public Subfamily Subfamily { get; set; }
        /// <summary>
        /// This Color is a ConnectorColor; the declared type decides, not the imported
        /// Xamarin.Forms Color.
        /// </summary>
        public ConnectorColor Color { get; set; }
        public string Cavities { get; set; }
        public Gender Gender { get; set; }
        /// <summary>
        /// SealedString is not computed from Sealed; the two are set independently.
        /// </summary>
        public bool Sealed { get; set; }
        public string SealedString { get; set; }
        public Picture Picture { get; set; }
    }
    #endregion

    #region Customer class
    public class Customer
    {
        public string Group { get; set; }
        public string Plant { get; set; }
        /// <summary>
        /// The customer's country has an id, Iso2 and name, a different shape from ShippingCountry.
        /// </summary>
        public Module_Order_Customer_Country Country { get; set; }
        public string Region { get; set; }
    }
    #endregion

    #region CustomerOrderCountryClass
    public class Module_Order_Customer_Country
    {
        public int Id { get; set; }
        public string Iso2 { get; set; }
        public string Name { get; set; }
    }
    #endregion

    #region Drawing Class
    public class Drawing
    {
        public int Id { get; set; }
        public Revision Revision { get; set; }
        public List<Drawing_Part> Parts { get; set; }
        public List<TSM_Component> Components { get; set; }
    }
    #endregion

    #region Family Connetor Class
    public class Family
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
    }
    #endregion

    #region Gender Class
    /// <summary>
    /// Connector_QRModule uses this Gender, with NameI18N, NameTranslated and ImagePath.
    /// GEOS.Models.Gender has only Id and Name.
    /// </summary>
    public class Gender
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
        public string ImagePath { get; set; }
    }
    #endregion
}

/*
 * Models a purchase order in full: supplier, warehouse, amount, Status, linked delivery notes and
 * invoices, line Items and user comments. Item holds numeric quantities and prices, while
 * ItemInfoToDisplay holds the same figures as strings along with flags, so values must be
 * formatted when copied from one to the other. Dates throughout are strings.
 */
using GEOS.Models.TSM.Orders;
using System.Collections.Generic;

namespace GEOS.Models.SRM
{
    public class OrderALLInfo
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public Supplier Supplier { get; set; }
        public string Warehouse { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string PaymentType { get; set; }
        public string Comments { get; set; }
        public string TextByDefault { get; set; }
        /// <summary>
        /// Amount comes with a currency code string but no exchange rate, unlike Order in the list
        /// model, which also carries ExchangeRate.
        /// </summary>
        public double Amount { get; set; }
        public string Currency { get; set; }
        public Status Status { get; set; }
        public List<LinkedDeliveryNote> LinkedDeliveryNotes { get; set; }
        public List<LinkedInvoice> LinkedInvoices { get; set; }

        public List<Item> Items { get; set; }
        public string CreationDate { get; set; }
        public string ModificationDate { get; set; }
        public bool IsClosed { get; set; }

        public string TeltarexSite { get; set; }
        public List<UserComments> UserComments { get; set; }
    }

    /// <summary>
    /// One article reference on an order line; IsGeneric is held as a string rather than a bool.
    /// </summary>
    public class Articles
    {
        public int Id { get; set; }

        public string Reference { get; set; }

        public string Description { get; set; }

        public string IsGeneric { get; set; }
    }

    public class Item
    {
        public Articles Articles { get; set; }
        /// <summary>
        /// Qty is an int while the prices are doubles; TotalPrice is stored as given and is not
        /// computed from Qty, UnitPrice and DiscountRate here.
        /// </summary>
        public int Qty { get; set; }
        public double UnitPrice { get; set; }
        public double DiscountRate { get; set; }
        public double TotalPrice { get; set; }
        public string WorkOrder { get; set; }
    }

    /// <summary>
    /// String-formatted copy of an Item for display, keyed by ID.
    /// </summary>
    public class ItemInfoToDisplay
    {
        public int ID { get; set; }
        public Articles Articles { get; set; }
        public string Qty { get; set; }
        public string UnitPrice { get; set; }
        public string DiscountPercentage { get; set; }
        public string TotalDiscount { get; set; }
        public string TotalPrice { get; set; }
        public string TotalPriceConverted { get; set; }
        /// <summary>
        /// HaveDiscount, IsComment and IsNotComment are separate settable bools; IsNotComment is
        /// not derived from IsComment, so both must be set together to stay consistent.
        /// </summary>
        public bool HaveDiscount { get; set; }
        public bool IsComment { get; set; }
        public bool IsNotComment { get; set; }
    }

    public class LinkedDeliveryNote
    {
        public int Id { get; set; }
        public string InternalCode { get; set; }
        public string SupplierCode { get; set; }
        public string DeliveryDate { get; set; }
        public double Amount { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Only delivery notes carry an ExchangeRate; LinkedInvoice has just an amount and a
        /// currency.
        /// </summary>
        public double ExchangeRate { get; set; }
    }

    public class LinkedInvoice
    {
        public int Id { get; set; }
        public string InternalCode { get; set; }
        public string SupplierCode { get; set; }
        public string IssueDate { get; set; }
        public double Amount { get; set; }
        public string Currency { get; set; }
    }

    public class UserComments
    {
        public string CreationTime { get; set; }
        public string Contents { get; set; }
        public CommentCreator Creator { get; set; }
    }

    /// <summary>
    /// Comment author, with a nested employee record that has its own id, name and code.
    /// </summary>
    public class CommentCreator
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public CommentLinkedEmployee LinkedEmployee { get; set; }
    }

    public class CommentLinkedEmployee
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Code { get; set; }
    }
}

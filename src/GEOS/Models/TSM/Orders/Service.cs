/*
 * Flattened service record that combines item, offer, customer location, purchase orders, dates
 * and pricing in one object, with a ServiceStatus of id and name and a list of PO entries. Most
 * values, including dates and Quantity, are strings, while UnitPrice is a double and OfferId an
 * int.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Orders
{
    public class Service
    {
        public string Code { get; set; }
        public string Reference { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Title translations keyed by string; Title itself is a separate value and is not picked
        /// from this map here.
        /// </summary>
        public Dictionary<string, string> TitleI18N { get; set; }
        public string Observations { get; set; }
        public string ItemStatus { get; set; }
        /// <summary>
        /// Attachments is a single string here, not a list as in ItemClass_FindService.
        /// </summary>
        public string Attachments { get; set; }
        public string WorkOrder { get; set; }
        public string Offer { get; set; }
        public int OfferId { get; set; }
        public string OfferStatus { get; set; }
        public string Project { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Plant { get; set; }
        public string Country { get; set; }
        public string CountryIso2Code { get; set; }
        public string Region { get; set; }
        public string BusinessUnit { get; set; }
        public string OfferAssignee { get; set; }
        public List<PO> PO { get; set; }
        public string DeliveryDate { get; set; }
        public string OpenDate { get; set; }
        public string EndDate { get; set; }
        public string Quantity { get; set; }
        public double UnitPrice { get; set; }
        public string Currency { get; set; }
        public string Validator { get; set; }
        /// <summary>
        /// Status is an object with an id and a name, unlike the string ItemStatus and OfferStatus
        /// above.
        /// </summary>
        public ServiceStatus ServiceStatus { get; set; }
        public string TeltarexSite { get; set; }
        public bool IsWorklogsRegistered { get; set; }
    }

    public class ServiceStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class PO
    {
        public string Date { get; set; }
        public string Code { get; set; }
        public string Group { get; set; }
        public string Plant { get; set; }
    }
}

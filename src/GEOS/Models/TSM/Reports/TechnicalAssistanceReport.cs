/*
 * Models a technical assistance report: requester and contact, the order with its customer group,
 * plant, country and address, a list of items, the creator and modifier, remarks and Status. Each
 * TARItem reuses the service models for parts, work logs and user comments, so those nested lists
 * have the same shape as in TS_FindService. Dates and item quantities are strings.
 */
using GEOS.Models.TSM.Orders;
using System.Collections.Generic;

namespace GEOS.Models.TSM.Reports
{
    public class TechnicalAssistanceReport
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public Contact Requester { get; set; }
        public Contact Contact { get; set; }
        public TAROrder Order { get; set; }
        public List<TARItem> Items { get; set; }
        public string CreationDate { get; set; }
        public Creator_FindService Creator { get; set; }
        public string ModificationDate { get; set; }
        /// <summary>
        /// Modifier is typed object, unlike the Creator_FindService used for Creator, so its
        /// contents must be cast or inspected before use.
        /// </summary>
        public object Modifier { get; set; }
        public string Remarks { get; set; }
        public Status Status { get; set; }
        public string TeltarexSite { get; set; }
    }

    public class TAROrder
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public TARCustomer Customer { get; set; }
    }

    public class TARCustomer
    {
        public TARGroup Group { get; set; }
        /// <summary>
        /// Plant reuses TARGroup, so both group and plant are just an id and a name.
        /// </summary>
        public TARGroup Plant { get; set; }
        public Module_Order_Customer_Country Country { get; set; }
        public Address Adress { get; set; }
    }

    public class TARGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class TARItem
    {
        public string Number { get; set; }
        public string Quantity { get; set; }
        public string Partnumber { get; set; }
        public TARArticle Article { get; set; }
        public List<Parts_FindService> Parts { get; set; }
        public List<WorkLog_FindService> WorkLogs { get; set; }
        public List<UserComment_FindService> UserComments { get; set; }
    }

    public class TARArticle
    {
        public int Id { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }

        public Dictionary<string, string> DescriptionI18N { get; set; }
    }
}

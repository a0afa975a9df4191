/*
 * Item detail with a description and its translations keyed by string, a Quantity held as a
 * string, a price and attachments.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Orders
{
    public class ItemClass_FindService
    {
        public string Reference { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> DescriptionI18N { get; set; }
        public string Quantity { get; set; }
        public Price_FindService Price { get; set; }
        public string Comments { get; set; }
        public string Status { get; set; }

        public List<Attachment> Attachments { get; set; }
    }
}

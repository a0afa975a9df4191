/*
 * Customer location as four plain strings: group, plant, country and region.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Customer_FindService
    {
        public string Group { get; set; }
        public string Plant { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
    }
}

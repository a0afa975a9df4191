/*
 * Offer summary with code, status, project, description and business unit as strings, plus a
 * nested customer location and assignee.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Offer_FindService
    {
        public string Code { get; set; }
        public string Status { get; set; }
        public string Project { get; set; }
        public string Description { get; set; }
        public Customer_FindService Customer { get; set; }
        public string BusinessUnit { get; set; }
        public Assignee_FindService Assignee { get; set; }
    }
}

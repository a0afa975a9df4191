/*
 * Work order with id, year, number and code, a delivery date string and its offer.
 */
namespace GEOS.Models.TSM.Orders
{
    public class WorkOrder_FindService
    {
        public int Id { get; set; }
        public int Year { get; set; }
        public string Code { get; set; }
        public int Number { get; set; }
        public string DeliveryDate { get; set; }
        public Offer_FindService Offer { get; set; }
    }
}

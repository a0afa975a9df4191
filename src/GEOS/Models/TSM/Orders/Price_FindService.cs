/*
 * Amount as a double with a currency code string and no price-list scope.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Price_FindService
    {
        public double Amount { get; set; }
        public string Currency { get; set; }
    }
}

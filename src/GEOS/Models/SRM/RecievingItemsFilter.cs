namespace GEOS.Models.SRM
{
    /// <summary>
    /// A filter of the items being received; PurchaseOrdersManager keeps a list of them and reads
    /// no member.
    /// </summary>
    public class RecievingItemsFilter
    {
    }
}

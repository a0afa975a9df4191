/*
 * Employee link record: numeric id, full name and a code string.
 */
namespace GEOS.Models.TSM.Orders
{
    public class LinkedEmployee_FindService
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Code { get; set; }
    }
}

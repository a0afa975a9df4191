/*
 * Assignee record with an id, a full name and a linked employee.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Assignee_FindService
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public LinkedEmployee_FindService LinkedEmployee { get; set; }
    }
}

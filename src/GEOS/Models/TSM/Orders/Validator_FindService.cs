/*
 * Person record of id, full name and linked employee, also used for service assignees.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Validator_FindService
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public LinkedEmployee_FindService LinkedEmployee { get; set; }
    }
}

/*
 * Author record with id, full name, linked employee and email; Assignee and Validator records have
 * no email.
 */
namespace GEOS.Models.TSM.Orders
{
    public class Creator_FindService
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public LinkedEmployee_FindService LinkedEmployee { get; set; }
        public string Email { get; set; }
    }
}

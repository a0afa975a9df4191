/*
 * Comment with an id, a creation time as a string, its contents and its creator; also the base for
 * change-log entries.
 */
namespace GEOS.Models.TSM.Orders
{
    public class UserComment_FindService
    {
        public int Id { get; set; }
        public string CreationTime { get; set; }
        public string Contents { get; set; }
        public Creator_FindService Creator { get; set; }
    }
}

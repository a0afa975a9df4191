/*
 * Change-log entries reuse the user comment shape unchanged and add no members.
 */
namespace GEOS.Models.TSM.Orders
{
    public class ChangeLogs_FindService : UserComment_FindService
    {
    }
}

namespace GEOS.ViewModels.HRM.Leaves
{
    /// <summary>
    /// Values of the leave and attendance status list (enumerated 97) that the leaves pages test.
    /// Only a draft may be sent for approval.
    /// </summary>
    public enum Statuses
    {
        Draft = 1618
    }
}

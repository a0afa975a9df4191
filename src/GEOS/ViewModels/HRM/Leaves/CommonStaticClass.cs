namespace GEOS.ViewModels.HRM.Leaves
{
    /// <summary>
    /// Ids of the enumerated lists the leaves pages fetch with GetEnumerated.
    /// </summary>
    public static class CommonStaticClass
    {
        public enum EnumeratedType
        {
            LeavesType = 32,
            HourAndAttendanceStatus = 97
        }
    }
}

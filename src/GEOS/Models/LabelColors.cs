namespace GEOS.Models
{
    /// <summary>
    /// Fixed label ids of the calendars' appointments (leave types use their own ids). Holidays
    /// are label 20, drawn in #0095d4.
    /// </summary>
    public enum LabelColors
    {
        Holiday = 20
    }
}

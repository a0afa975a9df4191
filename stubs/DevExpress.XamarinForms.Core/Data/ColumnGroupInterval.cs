// Stand-in for DevExpress.XamarinForms (not served here).
// ColumnGroupInterval: what a grouped column's rows are grouped by.
namespace DevExpress.Data
{
    public enum ColumnGroupInterval
    {
        Default,
        Value,
        DisplayText,
        Interval
    }
}

// Stand-in for DevExpress.XamarinForms (not served here).
// The editors' enumerations: filter mode, icon visibility and the time format.
namespace DevExpress.XamarinForms.Editors
{
    public enum FilterMode
    {
        StartsWith,
        Contains
    }

    public enum IconVisibility
    {
        Auto,
        Always,
        Never
    }

    public enum TimeFormatMode
    {
        Default,
        HourFormat12,
        HourFormat24
    }
}

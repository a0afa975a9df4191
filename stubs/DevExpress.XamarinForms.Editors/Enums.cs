// Stand-in for DevExpress.XamarinForms (not served here).
// The editors' enumerations: filter mode, icon visibility, the time format and where a numeric
// editor's up/down icons sit.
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

    public enum UpDownIconAlignment
    {
        Start,
        End
    }
}

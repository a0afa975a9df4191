// Stand-in for DevExpress.XamarinForms (not served here).
// DefaultBoolean: a yes/no setting that can also be left to the control.
namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}

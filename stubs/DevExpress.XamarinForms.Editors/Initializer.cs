// Stand-in for DevExpress.XamarinForms (not served here).
// Initializer: the editors' start-up call; the stand-in needs no platform set-up.
namespace DevExpress.XamarinForms.Editors
{
    public static class Initializer
    {
        public static void Init()
        {
        }
    }
}

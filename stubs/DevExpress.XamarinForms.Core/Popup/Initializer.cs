// Stand-in for DevExpress.XamarinForms (not served here).
// Initializer: the popup controls' start-up call; the stand-in needs no platform set-up.
namespace DevExpress.XamarinForms.Popup
{
    public static class Initializer
    {
        public static void Init()
        {
        }
    }
}

// Stand-in for DevExpress.XamarinForms (not served here).
// Initializer: the navigation controls' start-up call; the stand-in needs no platform set-up.
namespace DevExpress.XamarinForms.Navigation
{
    public static class Initializer
    {
        public static void Init()
        {
        }
    }
}

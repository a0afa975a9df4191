// Stand-in for DevExpress.XamarinForms (not served here).
// Initializer: the dataform controls' start-up call; the stand-in needs no platform set-up.
namespace DevExpress.XamarinForms.DataForm
{
    public static class Initializer
    {
        public static void Init()
        {
        }
    }
}

// Stand-in for DevExpress.XamarinForms (not served here).
// Initializer: the collectionview controls' start-up call; the stand-in needs no platform set-up.
namespace DevExpress.XamarinForms.CollectionView
{
    public static class Initializer
    {
        public static void Init()
        {
        }
    }
}

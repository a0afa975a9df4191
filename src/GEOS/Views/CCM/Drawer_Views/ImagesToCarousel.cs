/*
 * Holds one carousel entry: an image source and a settable empty flag.
 */
using Xamarin.Forms;

namespace GEOS.Views.CCM.Drawer_Views
{
    public class ImagesToCarousel
    {
        public ImageSource PathImage { get; set; }
        public bool IsEmpty { get; set; }
    }
}

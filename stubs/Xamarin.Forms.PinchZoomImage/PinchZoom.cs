// Stands in for Xamarin.Forms.PinchZoomImage (not served here): PinchZoom, a ContentView that
// holds the image the user may pinch to zoom. The phone has no pinch, so it shows its content as
// it is.
namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}

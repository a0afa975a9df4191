// Stands in for Rg.Plugins.Popup (not served here): what a popup's animation tells about the way
// the popup comes in and goes out.
namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation
    {
        uint DurationIn { get; }

        uint DurationOut { get; }
    }
}

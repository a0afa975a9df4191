// Stands in for Rg.Plugins.Popup (not served here): the kind of the animations a popup page is
// given (ScaleAnimation).
namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation
    {
    }
}

// Stands in for Rg.Plugins.Popup (not served here): where a popup comes in from and goes out to.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

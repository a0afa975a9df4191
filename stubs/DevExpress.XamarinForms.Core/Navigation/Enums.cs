// Stand-in for DevExpress.XamarinForms (not served here).
// The navigation enumerations: drawer and header panel positions, drawer behaviours, and the parts
// a tab header shows.
using System;

namespace DevExpress.XamarinForms.Navigation
{
    public enum Position
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public enum DrawerBehavior
    {
        Default,
        Push,
        SlideOnTop,
        TitleBarCompatible
    }

    [Flags]
    public enum HeaderElements
    {
        None = 0,
        Text = 1,
        Icon = 2
    }
}

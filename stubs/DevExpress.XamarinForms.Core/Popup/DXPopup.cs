// Stand-in for DevExpress.XamarinForms (not served here).
// DXPopup: its Content shows while IsOpen (kept two-way) and hides when the popup closes.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Popup
{
    public enum PopupVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    /// <summary>
    /// Opening only makes this view visible where it sits in the layout, and CornerRadius and
    /// VerticalAlignment go unused, unlike DevExpress, whose popup shows over the page.
    /// </summary>
    public class DXPopup : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DXPopup), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(DXPopup), default(CornerRadius));
        public static readonly BindableProperty VerticalAlignmentProperty = BindableProperty.Create(nameof(VerticalAlignment), typeof(PopupVerticalAlignment), typeof(DXPopup), PopupVerticalAlignment.Center);

        public DXPopup()
        {
            IsVisible = false;
        }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public PopupVerticalAlignment VerticalAlignment { get => (PopupVerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }

        static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DXPopup)bindable).IsVisible = (bool)newValue;
        }
    }
}

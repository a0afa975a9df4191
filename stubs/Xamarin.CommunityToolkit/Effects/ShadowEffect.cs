// Stand-in for Xamarin.CommunityToolkit (not served here): ShadowEffect's attached properties.
// The shadow's colour, opacity and blur radius that GEOS sets are kept on the view.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty OpacityProperty =
            BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), 0.0);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), 0.0);

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static double GetOpacity(BindableObject bindable) => (double)bindable.GetValue(OpacityProperty);

        public static double GetRadius(BindableObject bindable) => (double)bindable.GetValue(RadiusProperty);
    }
}

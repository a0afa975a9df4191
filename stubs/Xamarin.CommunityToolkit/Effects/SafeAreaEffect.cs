// Stand-in for Xamarin.CommunityToolkit (not served here): SafeAreaEffect's attached property and
// its SafeArea value. `xct:SafeAreaEffect.SafeArea="true"` asks that the page keep clear of the
// phone's notches on every side; the sides asked for are kept on the element.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class SafeAreaEffect
    {
        public static readonly BindableProperty SafeAreaProperty =
            BindableProperty.CreateAttached("SafeArea", typeof(SafeArea), typeof(SafeAreaEffect), default(SafeArea));

        public static SafeArea GetSafeArea(BindableObject bindable) => (SafeArea)bindable.GetValue(SafeAreaProperty);

        public static void SetSafeArea(BindableObject bindable, SafeArea value) => bindable.SetValue(SafeAreaProperty, value);
    }

    /// <summary>The sides on which the safe area is kept clear.</summary>
    [TypeConverter(typeof(SafeAreaTypeConverter))]
    public struct SafeArea
    {
        public SafeArea(bool uniformSafeArea)
            : this(uniformSafeArea, uniformSafeArea, uniformSafeArea, uniformSafeArea)
        {
        }

        public SafeArea(bool horizontal, bool vertical)
            : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public SafeArea(bool left, bool top, bool right, bool bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool Left { get; }

        public bool Top { get; }

        public bool Right { get; }

        public bool Bottom { get; }
    }

    /// <summary>Reads "true", "horizontal,vertical" or "left,top,right,bottom" from XAML.</summary>
    public class SafeAreaTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = (value ?? string.Empty).Split(',').Select(p => bool.Parse(p.Trim())).ToArray();
            switch (parts.Length)
            {
                case 1:
                    return new SafeArea(parts[0]);
                case 2:
                    return new SafeArea(parts[0], parts[1]);
                case 4:
                    return new SafeArea(parts[0], parts[1], parts[2], parts[3]);
                default:
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Cannot convert \"{0}\" into {1}", value, typeof(SafeArea)));
            }
        }
    }
}

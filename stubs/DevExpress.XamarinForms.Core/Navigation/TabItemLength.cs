// Stand-in for DevExpress.XamarinForms (not served here).
// TabItemLength and its converter: a length in units, or "*" (share the room) or "auto".
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Navigation
{
    [TypeConverter(typeof(TabItemLengthConverter))]
    public struct TabItemLength
    {
        public TabItemLength(double length)
        {
            Length = length;
            IsStar = false;
            IsAuto = false;
        }

        TabItemLength(bool star, bool auto)
        {
            Length = 0;
            IsStar = star;
            IsAuto = auto;
        }

        internal static TabItemLength Star => new TabItemLength(true, false);

        internal static TabItemLength Auto => new TabItemLength(false, true);

        internal double Length { get; }

        internal bool IsStar { get; }

        internal bool IsAuto { get; }

        public static implicit operator TabItemLength(double length)
        {
            return new TabItemLength(length);
        }

        public override string ToString()
        {
            return IsStar ? "*" : IsAuto ? "auto" : Length.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class TabItemLengthConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value?.Trim();
            if (string.IsNullOrEmpty(text) || string.Equals(text, "auto", StringComparison.OrdinalIgnoreCase))
                return TabItemLength.Auto;
            if (text == "*")
                return TabItemLength.Star;
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var length))
                return new TabItemLength(length);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(TabItemLength)}");
        }
    }
}

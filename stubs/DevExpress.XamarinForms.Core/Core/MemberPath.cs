// Stand-in for DevExpress.XamarinForms (not served here).
// MemberPath: reads an item's member by a dotted path ("Group.Name"), the way the controls read
// DisplayMember, FieldName, mappings and data members from their items.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace DevExpress.XamarinForms.Core.Internal
{
    internal static class MemberPath
    {
        /// <summary>True when every step of the path was found; an empty path gives the item itself.</summary>
        public static bool TryGetValue(object item, string path, out object value)
        {
            value = item;
            if (string.IsNullOrEmpty(path) || path == ".")
                return true;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                    return true;
                if (value is IDictionary dictionary)
                {
                    value = dictionary.Contains(name) ? dictionary[name] : null;
                    continue;
                }
                var type = value.GetType();
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    value = property.GetValue(value);
                    continue;
                }
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    value = field.GetValue(value);
                    continue;
                }
                value = null;
                return false;
            }
            return true;
        }

        public static object GetValue(object item, string path)
        {
            return TryGetValue(item, path, out var value) ? value : null;
        }

        /// <summary>The member's text; the item's own text when the member is not there.</summary>
        public static string GetText(object item, string path, string format = null)
        {
            if (item == null)
                return string.Empty;
            var value = TryGetValue(item, path, out var found) ? found : item;
            return Format(value, format);
        }

        /// <summary>Formats with "N2"-like formats as well as composite ones ("{0:d}").</summary>
        public static string Format(object value, string format)
        {
            if (value == null)
                return string.Empty;
            if (string.IsNullOrEmpty(format))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (format.Contains("{0"))
                return string.Format(CultureInfo.CurrentCulture, format, value);
            return value is IFormattable formattable
                ? formattable.ToString(format, CultureInfo.CurrentCulture)
                : value.ToString();
        }

        public static double ToDouble(object value)
        {
            if (value == null)
                return 0;
            try
            {
                return Convert.ToDouble(value, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}

/*
 * Turns a bool binding value into SelectedColor when true and DefaultColor otherwise, and supports
 * one-way bindings only because converting back throws.
 */
using System;
using Xamarin.Forms;

namespace GEOS.Views
{
    partial class IsSelectedToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool selected;
            // Null or non-bool input, such as the string "true", yields DefaultColor instead of
            // throwing.
            if (value is bool)
                selected = (bool)value;
            else
                return DefaultColor;

            return (selected) ? SelectedColor : DefaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

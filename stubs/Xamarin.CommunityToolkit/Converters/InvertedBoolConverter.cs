// Stand-in for Xamarin.CommunityToolkit (not served here): InvertedBoolConverter.
// Turns true into false and back, both ways; XAML uses it as `Converter={xct:InvertedBoolConverter}`,
// so it is its own markup extension too.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;

        static object Invert(object value)
        {
            if (value is bool flag)
            {
                return !flag;
            }

            throw new ArgumentException("InvertedBoolConverter takes a bool.", nameof(value));
        }
    }
}

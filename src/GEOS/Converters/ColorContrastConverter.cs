using System;
using System.Globalization;
using Xamarin.Forms;

namespace GEOS.Converters
{
    /// <summary>
    /// Gives the text colour that reads on a background: black on a light colour, white on a dark
    /// one. The bound value is the background, as a Color or as an HTML colour text ("#RRGGBB");
    /// anything else counts as white and gets black text.
    /// </summary>
    public class ColorContrastConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color background = Color.White;

            if (value is Color color)
            {
                background = color;
            }
            else if (value is string html && !string.IsNullOrWhiteSpace(html))
            {
                try
                {
                    background = Color.FromHex(html.Trim());
                }
                catch (Exception)
                {
                    background = Color.White;
                }
            }

            if (background.IsDefault || background.A == 0)
            {
                background = Color.White;
            }

            // Perceived brightness of the background, from 0 (black) to 1 (white).
            double luminance = (0.299 * background.R) + (0.587 * background.G) + (0.114 * background.B);

            return luminance > 0.6 ? Color.Black : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

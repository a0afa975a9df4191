// Stands in for FFImageLoading.Forms (not served here): turns the text of an image's source (a
// file name, or a web address) into an ImageSource, as the code building templates asks it to.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
        }
    }
}

using Xamarin.Forms;

namespace GEOS.Views
{
    partial class IsSelectedToColorConverter
    {
        /// <summary>
        /// The colour of an item that is not selected; the XAML that declares the converter sets
        /// both colours.
        /// </summary>
        public Color DefaultColor { get; set; }

        public Color SelectedColor { get; set; }
    }
}

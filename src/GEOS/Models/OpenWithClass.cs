/*
 * Describes one selectable entry of an open-with list: a name, a numeric option, an image and a
 * background colour string. Setting IsSelected raises its own change notice and then sets
 * SelectedBackgroundColor, which raises a second one. A bound row therefore follows both the flag
 * and its shading from a single assignment.
 */
namespace GEOS.Models
{
    using System.ComponentModel;

    using Xamarin.Forms;

    public partial class OpenWithClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public OpenWithClass(string name, int option, ImageSource imageSource, string background)
        {
            Name = name;
            Option = option;
            ImageSource = imageSource;
            BackgroundColor = background;
            // Assigning through the property rather than the field runs the setter, so a new entry
            // starts with SelectedBackgroundColor set to Transparent instead of the unset default.
            IsSelected = false;
        }

        public string Name { get; set; }

        public int Option { get; set; }

        public ImageSource ImageSource { get; set; }

        public string BackgroundColor { get; set; }

        private bool _isSelected;

        private Color _selectedBackgroundColor;

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                _isSelected = value;
                NotifyPropertyChanged();

                if (value)
                {
                    // A fixed hex colour shades the selected entry, and deselecting sets
                    // Transparent, so the shade follows IsSelected on each change.
                    SelectedBackgroundColor = Color.FromHex("#F5F5F5");
                }
                else
                {
                    SelectedBackgroundColor = Color.Transparent;
                }
            }
        }

        public Color SelectedBackgroundColor
        {
            get => _selectedBackgroundColor;

            set
            {
                _selectedBackgroundColor = value;
                NotifyPropertyChanged();
            }
        }
    }
}

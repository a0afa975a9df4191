/*
 * A tab entry whose Color and FontAttributes raise PropertyChanged, so a bound tab header restyles
 * when either is set.
 */
using GEOS.Models.WMS;

namespace GEOS.Models
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Xamarin.Forms;

    public partial class TabModel : INotifyPropertyChanged
    {
		private FontAttributes fontAttributes;
		private Color color;
		public int Id { get; set; }
		public string Name { get; set; }
		public Color Color
        {
            get => color;

            set
            {
                // Color skips the notice when the new value equals the old one, so assigning the
                // same colour again raises nothing.
                if (color != value)
                {
                    color = value;
                    NotifyPropertyChanged("Color");
                }
            }
        }
		public FontAttributes FontAttributes
        {
            get => fontAttributes;

            set
            {
                // FontAttributes notifies on every assignment, even when the value is unchanged.
                fontAttributes = value;
                NotifyPropertyChanged(nameof(FontAttributes));
            }
        }
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

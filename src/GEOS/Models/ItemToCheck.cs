/*
 * A named item with a check flag that raises PropertyChanged for IsChecked, so a bound checkbox
 * list can follow it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models
{
    public class ItemToCheck : INotifyPropertyChanged
    {
        public string Name { get; set; }
        private bool isChecked;
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // The notice fires on every assignment, even when the value is unchanged.
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

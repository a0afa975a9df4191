using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models
{
    /// <summary>
    /// One tab of a side drawer. Source is the icon name, ending in "blue" while the tab is
    /// selected and in "gray" otherwise; ColorHTML is the colour of its caption. The drawer
    /// changes them in place, so they notify.
    /// </summary>
    public class DrawerItem : INotifyPropertyChanged
    {
        private string source;
        private string colorHTML;
        private bool isSelected;

        public int Id { get; set; }
        public string Name { get; set; }

        public string Source
        {
            get => source;
            set
            {
                source = value;
                NotifyPropertyChanged();
            }
        }

        public string ColorHTML
        {
            get => colorHTML;
            set
            {
                colorHTML = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models.CRM
{
    /// <summary>
    /// The sites of one customer group in a region's list. A tap on the group shows or hides its
    /// sites, so IsExpanded and ArrowImage notify.
    /// </summary>
    public class SitesOfCustomer : INotifyPropertyChanged
    {
        private bool isExpanded;
        private string arrowImage;

        public string CustomerName { get; set; }
        public List<CustomerClass> Sites { get; set; }
        public int SitesCount { get; set; }
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                NotifyPropertyChanged();
            }
        }
        public string ArrowImage
        {
            get => arrowImage;
            set
            {
                arrowImage = value;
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

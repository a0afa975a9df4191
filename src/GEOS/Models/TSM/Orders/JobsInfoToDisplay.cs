/*
 * Display row for a job list. Only IsSelected, StatusColor and StatusName raise PropertyChanged
 * when set, so only those three update a bound view when changed after binding. The other
 * auto-properties, such as Title, Date and ImageType, must be filled before the row is bound.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GEOS.Models.TSM.Orders
{
    public class JobsInfoToDisplay : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _statusColor;
        private string _statusName;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Held as a string; each set raises PropertyChanged even when the value does not change.
        /// </summary>
        public string StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value;
                NotifyPropertyChanged();
            }
        }

        public string StatusName
        {
            get => _statusName;
            set
            {
                _statusName = value;
                NotifyPropertyChanged();
            }
        }

        public string Reference { get; set; }

        public ImageSource ImageType { get; set; }

        /// <summary>
        /// StatusId sits beside StatusName and StatusColor but is a plain property, so changing it
        /// neither updates them nor raises a notification.
        /// </summary>
        public int StatusId { get; set; }
        public string Title { get; set; }
        public string Plant { get; set; }
        public string Offer { get; set; }
        public int OfferId { get; set; }
        public string Group { get; set; }
        public string GroupCompleteInfo { get; set; }
        public string Country { get; set; }
        public string GroupCountry_Flag { get; set; }
        public string Date { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string DateToDisplay { get; set; }
        public string Code { get; set; }
        public string TeltarexSite { get; set; }
        public bool IsWorklogsRegistered { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name, and the null-conditional call
        /// skips raising when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Lists purchase orders in a response envelope, where each Order is a flat summary plus display
 * strings. Order implements INotifyPropertyChanged, but only IsSelected raises PropertyChanged.
 * Every other property, including the display fields, changes silently, so a bound view will not
 * refresh when they are set after binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models.SRM
{
    public class PurchaseOrdersList
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Order> Orders { get; set; }
    }

    public class Order : INotifyPropertyChanged
    {
        private bool isSelected;

        public int Id { get; set; }
        public string Code { get; set; }
        public Supplier Supplier { get; set; }
        public string Warehouse { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string PaymentType { get; set; }
        public string Comments { get; set; }
        public double Amount { get; set; }
        public string Currency { get; set; }
        public double ExchangeRate { get; set; }
        public Status Status { get; set; }
        public string CreationDate { get; set; }
        public string ModificationDate { get; set; }
        public string TeltarexSite { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the IsSelected
        /// setter reports "IsSelected"; the null-conditional call skips raising when no handler is
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // The event fires on every set, even when the value does not change.
                isSelected = value;
                NotifyPropertyChanged();
            }
        }
        public string DateToDisplay { get; set; }
        public string AmountToDisplay { get; set; }
        public double AmountConverted { get; set; }
        public string StatusNameDisplay { get; set; }
        public string StatusColorDisplay { get; set; }
    }
}

/*
 * Contact models. CostumerITEM holds one contact's display details, and only ImageAffinity raises
 * PropertyChanged when set, so a bound view picks up a new affinity image but not later changes to
 * the other fields. CostumersResponse wraps a list of Contact records with the common success,
 * company, terms and error fields.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    public class CostumerITEM: System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Notifies about Property changes
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies GUI
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            // The null-conditional call skips raising the event when no handler is attached;
            // CallerMemberName fills in the calling property's name.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These plain auto-properties raise no notification, so a bound view shows only their
        /// values at binding time.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; }
        public Gender Gender { get; set; }
        public string Plant { get; set; }
        public string NameAbbreviation { get; set; }
        public string Group { get; set; }
        public string JobTitle { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Region { get; set; }
        public string Department { get; set; }
        public string Country { get; set; }
        public string CountryFlag { get; set; }
        public string InfluenceLevel { get; set; }
        public string CompetitorAffinity { get; set; }
        public string TELTAREXAffinity { get; set; }
        /// <summary>
        /// Public backing field of ImageAffinity; assigning it directly bypasses the change
        /// notification.
        /// </summary>
        public ImageSource imageAffinity;
        public ImageSource ImageAffinity { get { return imageAffinity; } set { imageAffinity = value; NotifyPropertyChanged(); } }
    }
    public class CostumersResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Contact> Contacts { get; set; }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models.CRM
{
    /// <summary>
    /// Server envelope for the customer sites list; read Customers only when success is true.
    /// </summary>
    public class CustomersListResponse
    {
        public bool success { get; set; }
        public Error error { get; set; }
        public List<CustomerClass> Customers { get; set; }
    }

    /// <summary>
    /// One customer site (a plant of a customer group) as the server lists it. Flag_ISO and
    /// CountryName are set by the app when the site is about to be shown, so they notify.
    /// </summary>
    public class CustomerClass : INotifyPropertyChanged
    {
        private string flag_ISO;
        private string countryName;

        public GroupCustomerClass Group { get; set; }
        public string Plant { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string Zipcode { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string RegisteredName { get; set; }
        public string RegistrationNumber { get; set; }
        public string BusinessField { get; set; }
        public string BusinessType { get; set; }
        public string BusinessProduct { get; set; }
        public SalesOwner SalesOwner { get; set; }

        // Extra
        public string Flag_ISO
        {
            get => flag_ISO;
            set
            {
                flag_ISO = value;
                NotifyPropertyChanged();
            }
        }
        public string CountryName
        {
            get => countryName;
            set
            {
                countryName = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The customer group a site belongs to.
    /// </summary>
    public class GroupCustomerClass
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The employee in charge of a customer site's sales.
    /// </summary>
    public class SalesOwner
    {
        public int Id { get; set; }
        public string FullName { get; set; }
    }
}

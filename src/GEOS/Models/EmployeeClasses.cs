using Xamarin.Forms;

namespace GEOS.Models
{
    /// <summary>
    /// An active employee of the directory (one entry of EmployeesResponse.ListActive). Location
    /// is the abbreviation of the plant where the employee works.
    /// </summary>
    public class ListActive
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Skype { get; set; }
        public string Location { get; set; }
        public JobDescription_short JobDescription { get; set; }
    }

    /// <summary>
    /// An employee as the lists and the contact card show it. PhotoSource is the rounded photo;
    /// set it to null before the item is serialized.
    /// </summary>
    public class EmployeeITEM
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string NameAbbreviation { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Skype { get; set; }
        public string Plant { get; set; }
        public string Location { get; set; }
        public string JobTitle { get; set; }
        public string JobCode { get; set; }
        public string Department { get; set; }
        public ImageSource PhotoSource { get; set; }
    }
}

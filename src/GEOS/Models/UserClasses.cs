using System.Collections.Generic;
using GEOS.Models.HRM;
using Xamarin.Forms;

namespace GEOS.Models
{
	/// <summary>
	/// Reply of the user lookup. Users can hold several entries.
	/// </summary>
	public class UserLogged
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<User> Users { get; set; }
        public Error error { get; set; }
	}

    /// <summary>
    /// A GEOS user. IsImpersonate is the text "true" or "false"; LinkedEmployee is null for a
    /// user who is no employee.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public Gender Gender { get; set; }
        public string Plant { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string IsImpersonate { get; set; }
        public LinkedEmployee LinkedEmployee { get; set; }
        public List<AuthorizedModule> AuthorizedModules { get; set; }
    }

    /// <summary>
    /// The employee behind a user (or behind an operator of a module).
    /// </summary>
    public class LinkedEmployee
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public JobDescription_short JobDescription { get; set; }
        public List<ShiftClass> Shifts { get; set; }
    }

    /// <summary>
    /// What the app keeps of the logged user (stored as JSON under "UserInfo" and sent to the
    /// flyout header). PhotoToOpen is the photo in Base64.
    /// </summary>
    public class UserInfo
    {
        public int LinkedEmployeeID { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Plant { get; set; }
        public JobDescription_short JobDescription { get; set; }
        public string PhotoToOpen { get; set; }
        public bool IsDefaultPhoto { get; set; }
    }

    /// <summary>
    /// GEOS.Models.Gender. A separate Gender type with more fields exists in GEOS.Models.TSM; which
    /// one is meant depends on the namespace in use.
    /// </summary>
    public class Gender
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class AuthorizedModule
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// An image used for display; it is not plain transferred data.
        /// </summary>
        public ImageSource ModuleImage { get; set; }
        public string Acronym { get; set; }
        public string HtmlColor { get; set; }
        /// <summary>
        /// Permissions are listed per module, so any access check has to look at the module entry.
        /// </summary>
        public List<ModulePermission> Permissions { get; set; }
    }

    public class ModulePermission
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

}

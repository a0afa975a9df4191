using System.Collections.Generic;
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

namespace GEOS.Models
{
    /// <summary>
    /// A contact of a customer or supplier. Inactive is the text "true" or "false"; the
    /// affinities and the influence level are texts as the server names them.
    /// </summary>
    public class Contact
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Gender Gender { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Group { get; set; }
        public string Plant { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string Inactive { get; set; }
        public string InfluenceLevel { get; set; }
        public string CompetitorAffinity { get; set; }
        public string TeltarexAffinity { get; set; }
    }
}

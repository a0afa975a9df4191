using System.Collections.Generic;

namespace GEOS.Models.CCM
{
    /// <summary>
    /// Server envelope for the translated connector families (Common/Connectors/Families).
    /// </summary>
    public class ConnectorFamilies
    {
        public bool success { get; set; }
        public List<FamilyTranslated> Families { get; set; }
        public Error error { get; set; }
    }

    /// <summary>
    /// A family with its names by language key and its subfamilies; Subfamilies is null when the
    /// family has none.
    /// </summary>
    public class FamilyTranslated
    {
        public int Id { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public List<Subfamily> Subfamilies { get; set; }
    }

    /// <summary>
    /// A subfamily, as listed under a translated family (NameI18N) or on a connector (Name).
    /// </summary>
    public class Subfamily
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
    }
}

using System.Collections.Generic;

namespace GEOS.Models
{
    /// <summary>
    /// Quality documents reply, using the same envelope fields as the other responses.
    /// </summary>
    public class QualityDocumentsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<QualityDocument> Documents { get; set; }
    }
}

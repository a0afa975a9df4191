/*
 * Shapes a photo reply: the common success, company, terms and error fields plus a Photo whose
 * Contents holds the picture as a string.
 */
namespace GEOS.Models
{
    public class PhotoResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public Photo Photo { get; set; }
    }

    public class Photo
    {
        public string Contents { get; set; }
    }
}

/*
 * Common response envelope: a success flag, company and terms strings, and an error object.
 */
namespace GEOS.Models
{
    public class GenericResponse
    {

        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
    }
}

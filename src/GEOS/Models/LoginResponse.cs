/*
 * Shapes the login reply: a success flag, company and terms text, and an Error with a numeric code
 * and info text.
 */
namespace GEOS.Models
{
    public class LoginResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
    }

    public class Error
    {
		public int code { get; set; }
        public string info { get; set; }
	}

}

/*
 * Employee list response with the ListActive entries and the common success, company, terms and
 * error fields, plus a short job description of organization, department, job code, title and
 * scope strings.
 */
using System.Collections.Generic;

namespace GEOS.Models
{
    public class EmployeesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public List<ListActive> ListActive { get; set; }
    }

    public class JobDescription_short
    {
        public string Organization { get; set; }
        public string Department { get; set; }
        public string JobCode { get; set; }
        public string JobTitle { get; set; }
        public string Scope { get; set; }
    }
}

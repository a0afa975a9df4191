/*
 * Models for enumerated value lists. EnumeratedResponse wraps Enumerated groups, each holding
 * Values with an abbreviation, colour, image name, in-use flag and a dictionary of names.
 * EnumeratedItem is a flatter form with a display name, image path and image source.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    public class EnumeratedItem
    {
        public int Id { get; set; }
        public string Namel18N { get; set; }
        public string ImagePath { get; set; }

        public ImageSource ImageURL { get; set; }
        public string UtilData { get; set; }
    }

    public class EnumeratedResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<Enumerated> Enumerated { get; set; }
        public Error error { get; set; }
    }
    public class Value
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Maps the JSON key Name_I18N onto this property, so Newtonsoft.Json reads that JSON
        /// object into a string-to-string dictionary.
        /// </summary>
        [JsonProperty("Name_I18N")]
        public Dictionary<string, string> NameI18N { get; set; }
        public string Abbreviation { get; set; }
        public string HtmlColor { get; set; }
        public string ImageName { get; set; }
        public bool InUse { get; set; }
    }


    public class Enumerated
    {
        public int IdEnumerated { get; set; }
        public string Name { get; set; }
        public List<Value> Values { get; set; }
    }
}

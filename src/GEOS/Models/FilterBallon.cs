/*
 * Holds one filter entry: its display text, an id and a type string.
 */
using System;

namespace GEOS.Models
{
    public class FilterBallon
    {
        public string ValueToDisplay { get; set; }
        public int Id { get; set; }
        public string Type { get; set; }
    }
}

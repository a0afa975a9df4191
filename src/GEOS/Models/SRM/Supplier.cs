/*
 * Supplier identity for purchase orders: registered name, group, region and a country given by its
 * name and ISO2 code.
 */
namespace GEOS.Models.SRM
{
    public class Supplier
    {
        public string RegisteredName { get; set; }
        public string Group { get; set; }
        public CountrySupplier Country { get; set; }
        public string Region { get; set; }
    }

    public class CountrySupplier
    {
        public string Name { get; set; }
        public string ISO2 { get; set; }
    }
}

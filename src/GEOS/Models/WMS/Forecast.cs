namespace GEOS.Models.WMS
{
    /// <summary>
    /// One planned stock movement of an article: a purchase order brings a positive Quantity, a
    /// work order a negative one. Type, QuantityToDisplay and IconPath are set by the app.
    /// </summary>
    public class Forecast
    {
        public string Order { get; set; }
        public int Quantity { get; set; }

        // Extra
        public string Type { get; set; }
        public int QuantityToDisplay { get; set; }
        public string IconPath { get; set; }
    }
}

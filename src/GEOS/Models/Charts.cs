/*
 * Plain chart data holders: ChartLegend carries one legend row as display strings plus a float
 * value, and ChartItem pairs a category id with a value and colour.
 */
namespace GEOS.Models
{
    public class ChartLegend
    {
        public string Title { get; set; }
        public float Value { get; set; }
        public string ValueString { get; set; }
        public string Percentage { get; set; }
        public string BackgroundColor { get; set; }
        public string ImageSource { get; set; }
    }

    public class ChartItem
    {
        public int Id_Categoy { get; set; }
        public float Value { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// Sets all three fields at once; the class has no parameterless constructor.
        /// </summary>
        public ChartItem(int id_category, float value, string color)
        {
            Id_Categoy = id_category;
            Value = value;
            Color = color;
        }
    }
}

namespace GEOS.Models.CCM
{
    /// <summary>
    /// A connector colour. HtmlColor holds the colour code, or an image file name when
    /// IsTransparentOrMulticolor is set; HaveColor and IsTransparentOrMulticolor are set by the app.
    /// </summary>
    public class ColorClass
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string HtmlColor { get; set; }

        // Extra
        public bool HaveColor { get; set; }
        public bool IsTransparentOrMulticolor { get; set; }
    }
}

/*
 * Holds one connector colour: an id, a name, the NameI18N dictionary of names, a NameTranslated
 * text and an HtmlColor string.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using GEOS.Models.TSM;

namespace GEOS.Models.TSM
{
    #region ConnectorColor Class
    public class ConnectorColor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string NameTranslated { get; set; }
        public string HtmlColor { get; set; }
    }
    #endregion
}

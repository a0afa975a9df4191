using System.Collections.Generic;

namespace GEOS.Models
{
    /// <summary>
    /// Quality documents reply, using the same envelope fields as the other responses.
    /// </summary>
    public class QualityDocumentsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<QualityDocument> Documents { get; set; }
    }

    /// <summary>
    /// A quality document of a module. Type names the kind of document; the module page fills
    /// the display fields (FileName_Size_ToDisplay, ImageType, DownloadImageVisible).
    /// </summary>
    public class QualityDocument
    {
        public string Type { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string Size { get; set; }

        public string FileName_Size_ToDisplay { get; set; }
        public string ImageType { get; set; }
        public bool DownloadImageVisible { get; set; }
    }
}

// Stands in for Plugin.XamarinFormsSaveOpenPDFPackage (not served here): saves the PDF into the
// phone's documents folder ($GEOS_PHONE_HOME/documents, by default the system temp folder's
// geos-phone/documents) and prints "[pdf] <path>" to stdout, where the phone would open it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    internal class PhonePdfViewer : IXamarinFormsSaveOpenPDFPackage
    {
        public async Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context = PDFOpenContext.InApp)
        {
            string home = Environment.GetEnvironmentVariable("GEOS_PHONE_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Path.GetTempPath(), "geos-phone");

            string folder = Path.Combine(home, "documents");
            Directory.CreateDirectory(folder);

            // Only the name is kept, so a name with folders in it stays inside documents.
            string path = Path.Combine(folder, Path.GetFileName(fileName));
            byte[] data = stream.ToArray();
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await file.WriteAsync(data, 0, data.Length);
            }

            Console.WriteLine("[pdf] " + path);
        }
    }
}

// Stands in for Plugin.XamarinFormsSaveOpenPDFPackage (not served here): the save-and-open call
// the app makes, and where the PDF opens.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public enum PDFOpenContext
    {
        InApp,
        ChooseApp
    }

    public interface IXamarinFormsSaveOpenPDFPackage
    {
        Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context = PDFOpenContext.InApp);
    }
}

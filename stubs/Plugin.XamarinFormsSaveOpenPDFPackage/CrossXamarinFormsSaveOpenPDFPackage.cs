// Stands in for Plugin.XamarinFormsSaveOpenPDFPackage (not served here):
// CrossXamarinFormsSaveOpenPDFPackage.Current, which saves a PDF and opens it.
namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static IXamarinFormsSaveOpenPDFPackage Current { get; } = new PhonePdfViewer();
    }
}

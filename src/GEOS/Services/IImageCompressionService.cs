namespace GEOS.Services
{
    /// <summary>
    /// Compresses a photo before it is uploaded. filePath is the photo's file, read for its
    /// orientation. Each platform registers its implementation in DependencyService.
    /// </summary>
    public interface IImageCompressionService
    {
        byte[] CompressImage(byte[] imageData, string filePath);
    }
}

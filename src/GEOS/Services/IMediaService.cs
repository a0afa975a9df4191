namespace GEOS.Services
{
    /// <summary>
    /// Saves files in the phone's gallery or downloads. Each platform registers its
    /// implementation in DependencyService.
    /// </summary>
    public interface IMediaService
    {
        void SaveImageFromByte(byte[] imageByte, string filename);

        void SaveDocumentsFromByte(byte[] documentByte, string filename);
    }
}

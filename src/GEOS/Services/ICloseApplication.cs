namespace GEOS.Services
{
    /// <summary>
    /// Closes the app. Each platform registers its implementation in DependencyService.
    /// </summary>
    public interface ICloseApplication
    {
        void closeApplication();
    }
}

namespace GEOS.Services
{
    /// <summary>
    /// The phone's location switch. Each platform registers its implementation in
    /// DependencyService.
    /// </summary>
    public interface IGpsDependencyService
    {
        /// <summary>
        /// True when the location service is switched on.
        /// </summary>
        bool IsGpsEnable();

        /// <summary>
        /// Opens the phone's location settings so the user can switch the service on.
        /// </summary>
        void OpenSettings();
    }
}

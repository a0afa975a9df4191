namespace GEOS.Services
{
    /// <summary>
    /// Colours the phone's status bar. Each platform registers its implementation in
    /// DependencyService.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        /// <summary>
        /// hexColor is a colour name or "#RRGGBB"; darkStatusBarTint draws dark icons on a light
        /// bar.
        /// </summary>
        void SetColoredStatusBar(string hexColor, bool darkStatusBarTint = false);
    }
}

namespace GEOS.ViewModels.Common
{
    /// <summary>
    /// The values BaseViewModel.GetBusyStatus returns: Busy (0) while an action is still running,
    /// so a tap is dropped; Free (1) when the action may go on.
    /// </summary>
    public static class BusyStatus
    {
        public const int Busy = 0;
        public const int Free = 1;
    }
}

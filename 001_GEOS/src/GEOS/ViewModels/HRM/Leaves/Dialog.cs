namespace GEOS.ViewModels.HRM.Leaves
{
    /// <summary>
    /// The value GetBusyStatus returns while the view model is still busy with a previous action,
    /// so the new one is dropped.
    /// </summary>
    public static class Dialog
    {
        public const int NONE_OPENED = 0;
    }
}

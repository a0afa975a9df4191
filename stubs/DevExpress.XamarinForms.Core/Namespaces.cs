// Stand-in for DevExpress.XamarinForms (not served here).
// Namespaces that GEOS files name in `using` lines without calling anything from them: each holds
// only an internal marker, so those using lines compile and nothing public is added.

namespace DevExpress.XamarinForms.Grid
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Layout
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.DataSorting.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.CollectionView.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Navigation.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Scheduler.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Scheduler.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Core.Themes
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Core.Native
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Core.Export
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XamarinForms.Charts.Native
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Data.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

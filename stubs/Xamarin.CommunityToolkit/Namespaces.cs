// Stand-in for Xamarin.CommunityToolkit (not served here): namespaces that GEOS files import
// (`using Xamarin.CommunityToolkit.ObjectModel;`, `using Xamarin.CommunityToolkit.UI.Views.Options;`)
// but from which they use nothing. A using directive needs its namespace to exist, and a namespace
// exists only with a type in it, so each holds one internal marker and nothing else.
namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceMarker
    {
    }
}

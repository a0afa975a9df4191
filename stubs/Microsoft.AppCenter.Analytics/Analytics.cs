// Stands in for Microsoft.AppCenter.Analytics (not served here): the events the app tracks,
// written to stderr as they would be sent.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("event " + name, properties);
        }
    }
}

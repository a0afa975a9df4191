// Stands in for Microsoft.AppCenter.Crashes (not served here): the errors the app reports,
// written to stderr with their properties and stack as they would be sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("error " + exception, properties);
        }
    }
}

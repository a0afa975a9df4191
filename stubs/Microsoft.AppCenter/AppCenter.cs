// Stands in for Microsoft.AppCenter (not served here): AppCenter.Start, which names the services
// that report, and the stderr log through which they show what they would send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.AppCenter.Analytics")]
[assembly: InternalsVisibleTo("Microsoft.AppCenter.Crashes")]

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object gate = new object();

        /// <summary>
        /// Starts reporting for the given services (Analytics, Crashes).
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Write("start " + string.Join(", ", (services ?? new Type[0]).Select(s => s.Name)));
        }

        /// <summary>
        /// Writes one report to stderr as "[appcenter] TEXT", then its properties one a line.
        /// </summary>
        internal static void Write(string text, IDictionary<string, string> properties = null)
        {
            lock (gate)
            {
                Console.Error.WriteLine("[appcenter] " + text);
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        Console.Error.WriteLine("[appcenter]   " + property.Key + " = " + property.Value);
                    }
                }
            }
        }
    }
}

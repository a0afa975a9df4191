// Starts the stand-in server in-process on a free loopback port with its seed data, points the app
// at it, and starts GEOS on the stand-in phone with an empty phone folder; the test then acts as
// the user, one command at a time.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Phone;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GEOS.Tests
{
    public sealed class PhoneSession : IDisposable
    {
        readonly WebApplication server;
        readonly SynchronizationContext testContext = SynchronizationContext.Current;

        public PhoneSession(string home = null)
        {
            server = GeosServer.Server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("GEOS_API_URL", GeosServer.Server.ApiUrl(server));
            Home = home ?? Path.Combine(Path.GetTempPath(), "geos-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GEOS_PHONE_HOME", Home);
            Driver = Program.Start(() => new App());
        }

        public string Home { get; }

        public Driver Driver { get; }

        // Runs the commands and gives the screen after the last one.
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
                Driver.Run(command);
            return Driver.Screen.Render();
        }

        public string Screen => Driver.Screen.Render();

        // Runs the commands with the app pointed at a port where no server listens, then points it
        // back at this session's server; gives the screen after the last one.
        public string Offline(params string[] commands)
        {
            Environment.SetEnvironmentVariable("GEOS_API_URL", "http://127.0.0.1:9/GEOS/API/");
            try
            {
                return Do(commands);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GEOS_API_URL", GeosServer.Server.ApiUrl(server));
            }
        }

        // Logs in from the log-in page and waits for the first page.
        public string LogIn(string user = "lvidal", string password = "Laura2026") =>
            Do("type Username " + user, "type Password " + password, "tap Login");

        // The phone's UI loop stops being this thread's context, so the test runner goes on.
        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(testContext);
            server.StopAsync().GetAwaiter().GetResult();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}

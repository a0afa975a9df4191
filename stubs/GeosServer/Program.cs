// Stand-in for the company's ERP backend that GEOS talks to (not available here): the REST paths
// that APIServices calls under /GEOS/API/, served from made-up data kept in memory, loaded at
// start from the seed/*.json files beside this program.
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class Server
    {
        // Builds the server on a loopback address; port 0 takes a free one.
        public static WebApplication Build(string url = "http://127.0.0.1:0", string seedFolder = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var store = new Store(seedFolder ?? Path.Combine(AppContext.BaseDirectory, "seed"));
            app.Use(async (context, next) =>
            {
                // Every call carries the app's fixed Basic credentials; pictures (Images.aspx) are
                // fetched without them.
                if (!context.Request.Headers.Authorization.ToString().StartsWith("Basic ")
                    && !context.Request.Path.Value.EndsWith("/Images.aspx", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                await next();
            });
            // Each *Api class of this program maps its part of the paths.
            var api = app.MapGroup("/GEOS/API");
            foreach (var part in typeof(Server).Assembly.GetTypes().Where(t => t.Name.EndsWith("Api")).OrderBy(t => t.Name))
                part.GetMethod("Map")?.Invoke(null, new object[] { api, store });
            return app;
        }

        public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string seedFolder = null)
        {
            var app = Build(url, seedFolder);
            await app.StartAsync();
            return app;
        }

        // The address clients use: http://127.0.0.1:PORT/GEOS/API/
        public static string ApiUrl(WebApplication app) => app.Urls.First().TrimEnd('/') + "/GEOS/API/";

        public static async Task Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GEOS_SERVER_URL") ?? "http://127.0.0.1:5080";
            var app = await StartAsync(url);
            Console.Error.WriteLine("GeosServer listening on " + ApiUrl(app));
            await app.WaitForShutdownAsync();
        }
    }
}

// Stand-in for the ERP backend: its data, in memory, as the seed files give it at start.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public class Store
    {
        readonly JsonObject data;

        // Every .json file of the seed folder; their collections are joined by name.
        public Store(string seedFolder)
        {
            data = new JsonObject();
            foreach (var file in Directory.GetFiles(seedFolder, "*.json").OrderBy(f => f))
                foreach (var (name, items) in JsonNode.Parse(File.ReadAllText(file)).AsObject().ToList())
                    foreach (var item in items.AsArray().ToList())
                        this[name].Add(Copy(item));
        }

        public object Lock { get; } = new object();

        // A collection of the seed (users, employees, companies ...).
        public JsonArray this[string name] => (data[name] ??= new JsonArray()).AsArray();

        public IEnumerable<JsonObject> All(string name) => this[name].Select(n => n.AsObject());

        // The next free Id of a collection.
        public int NextId(string name, string idField = "Id") =>
            All(name).Select(o => (int?)o[idField]?.GetValue<int>() ?? 0).DefaultIfEmpty(0).Max() + 1;

        public static JsonNode Copy(JsonNode node) => node?.DeepClone();

        // A reply in the backend's common layout: success, company, terms, error, then the data.
        public static IResult Ok(string key = null, JsonNode value = null)
        {
            var reply = new JsonObject { ["success"] = true, ["company"] = "GEOS", ["terms"] = "" };
            if (key != null)
                reply[key] = value;
            return Results.Text(reply.ToJsonString(), "application/json");
        }

        // The backend's error reply; statusCode is the HTTP status where it is not 200.
        public static IResult Fail(int code, string info, int? statusCode = null) =>
            Results.Text(new JsonObject
            {
                ["success"] = false,
                ["company"] = "GEOS",
                ["terms"] = "",
                ["error"] = new JsonObject { ["code"] = code, ["info"] = info }
            }.ToJsonString(), "application/json", statusCode: statusCode);

        public static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.Select(Copy).ToArray());
    }
}

// Stand-in for the ERP backend: Common/ (users, log-in, photos, enumerated values, languages,
// currencies, countries).
using System.Text;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class CommonApi
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            // Credentials = "user:" + Base64(password), URL-encoded by the app.
            api.MapGet("/Common/Users/Authenticate", (string credentials) =>
            {
                var colon = (credentials ?? "").IndexOf(':');
                if (colon < 0)
                    return Store.Fail(856, "Wrong credentials format");
                var name = credentials.Substring(0, colon);
                string password;
                try
                {
                    password = Encoding.UTF8.GetString(Convert.FromBase64String(credentials.Substring(colon + 1)));
                }
                catch (FormatException)
                {
                    return Store.Fail(856, "Wrong credentials format");
                }
                var user = FindUser(store, name);
                if (user == null)
                    return Store.Fail(763, "Unknown user");
                if ((string)user["Password"] != password)
                    return Store.Fail(764, "The password is not valid for user " + name);
                return Store.Ok();
            });

            api.MapGet("/Common/Users/List", (string username) =>
            {
                var user = FindUser(store, username);
                if (user == null)
                    return Store.Fail(763, "Unknown user " + username);
                var reply = (JsonObject)Store.Copy(user);
                reply.Remove("Password");
                reply.Remove("Photo");
                return Store.Ok("Users", new JsonArray(reply));
            });

            api.MapGet("/Common/Users/Photo", (int idUser) =>
                Photo(store.All("users").FirstOrDefault(u => (int)u["Id"] == idUser)));

            api.MapGet("/Common/Enumerated/Photo", (int idValue) =>
                Photo(store.All("enumerated").SelectMany(e => e["Values"].AsArray().Select(v => v.AsObject()))
                    .FirstOrDefault(v => (int)v["Id"] == idValue && v.ContainsKey("Photo"))));

            api.MapGet("/Common/Enumerated/List", (int idEnumerated) =>
            {
                var list = store.All("enumerated").Where(e => (int)e["IdEnumerated"] == idEnumerated).ToList();
                if (list.Count == 0)
                    return Store.Fail(404, "Unknown enumerated list " + idEnumerated);
                var copies = list.Select(e => (JsonObject)Store.Copy(e)).ToList();
                foreach (var value in copies.SelectMany(e => e["Values"].AsArray()))
                    value.AsObject().Remove("Photo");
                return Store.Ok("Enumerated", new JsonArray(copies.ToArray()));
            });

            api.MapGet("/Common/Languages/List", () => Store.Ok("Languages", Store.Array(store["languages"])));

            api.MapGet("/Common/Currencies/List", () => Store.Ok("Currencies", Store.Array(store["currencies"])));

            api.MapGet("/Common/Countries/List", () => Store.Ok("Countries", Store.Array(store["countries"])));
        }

        public static JsonObject FindUser(Store store, string name) =>
            store.All("users").FirstOrDefault(u => string.Equals((string)u["UserName"], name?.Trim(), StringComparison.OrdinalIgnoreCase));

        // A photo reply: Contents is the picture in Base64, empty when there is none.
        public static IResult Photo(JsonObject owner)
        {
            if (owner == null)
                return Store.Fail(404, "Not found");
            return Store.Ok("Photo", new JsonObject { ["Contents"] = (string)owner["Photo"] ?? "" });
        }
    }
}

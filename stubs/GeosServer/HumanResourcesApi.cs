// Stand-in for the ERP backend: HumanResources/ (companies, holidays, employees).
using System.Globalization;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class HumanResourcesApi
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/HumanResources/Companies/List", () => Store.Ok("Companies", Store.Array(store["companies"])));

            // Holidays of the plants (all when none is named) that touch the period; a holiday
            // kept with EveryYear falls on the same days of each year. With Split, a holiday of
            // several days comes as one entry a day.
            api.MapGet("/HumanResources/Holidays/List", (string fromDate, string toDate, string plants, bool? split) =>
            {
                var from = Date(fromDate);
                var to = Date(toDate);
                var wanted = List(plants);
                var result = new JsonArray();
                foreach (var stored in store.All("holidays"))
                {
                    if (wanted.Count > 0 && !wanted.Contains((string)stored["Company"]))
                        continue;
                    foreach (var h in Occurrences(stored, from.Year, to.Year))
                    {
                        var start = Date((string)h["StartDate"]);
                        var end = Date((string)h["EndDate"]);
                        if (end < from || start > to)
                            continue;
                        if (split != true || start == end)
                        {
                            result.Add(h);
                            continue;
                        }
                        for (var day = start; day <= end; day = day.AddDays(1))
                        {
                            var one = (JsonObject)Store.Copy(h);
                            one["StartDate"] = day.ToString("yyyy-MM-dd");
                            one["EndDate"] = day.ToString("yyyy-MM-dd");
                            result.Add(one);
                        }
                    }
                }
                return Store.Ok("Holidays", result);
            });

            // Active employees, optionally of some plants (by abbreviation) and of a job code.
            api.MapGet("/HumanResources/Employees/ListActive", (int year, string plants, string jd) =>
            {
                var wanted = List(plants);
                var result = store.All("employees")
                    .Where(e => (bool?)e["Active"] != false)
                    .Where(e => wanted.Count == 0 || wanted.Contains((string)e["Location"]))
                    .Where(e => string.IsNullOrEmpty(jd) || List(jd).Contains((string)e["JobDescription"]?["JobCode"]))
                    .Select(e =>
                    {
                        var copy = (JsonObject)Store.Copy(e);
                        copy.Remove("Photo");
                        copy.Remove("Active");
                        return (JsonNode)copy;
                    });
                return Store.Ok("ListActive", new JsonArray(result.ToArray()));
            });

            api.MapGet("/HumanResources/Employees/Photo", (int idEmployee, bool? roundedShape) =>
                CommonApi.Photo(store.All("employees").FirstOrDefault(e => (int)e["Id"] == idEmployee)));
        }

        // A holiday as it falls in the years asked for: once as stored, or in each year when it
        // is kept with EveryYear (without that flag in the reply).
        static IEnumerable<JsonObject> Occurrences(JsonObject holiday, int fromYear, int toYear)
        {
            var copy = (JsonObject)Store.Copy(holiday);
            if ((bool?)copy["EveryYear"] != true)
            {
                yield return copy;
                yield break;
            }
            copy.Remove("EveryYear");
            var start = Date((string)copy["StartDate"]);
            var end = Date((string)copy["EndDate"]);
            for (var year = fromYear; year <= toYear; year++)
            {
                var one = (JsonObject)Store.Copy(copy);
                var shift = year - start.Year;
                one["StartDate"] = start.AddYears(shift).ToString("yyyy-MM-dd");
                one["EndDate"] = end.AddYears(shift).ToString("yyyy-MM-dd");
                yield return one;
            }
        }

        public static DateTime Date(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).Date;

        public static List<string> List(string text) =>
            (text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}

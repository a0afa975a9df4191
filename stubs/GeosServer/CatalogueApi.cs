// Stand-in for the ERP backend: the catalogues (Sales/ categories, articles, modules, templates,
// detections, plants' currencies and prices; Warehouse/Articles photo and attachments) and the
// connectors (Common/Connectors/ families, manufacturers, search, photo, attachments, visual aids),
// with the files the app fetches by path (Images.aspx).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class CatalogueApi
    {
        // Fields the store keeps for itself and never sends.
        static readonly string[] Hidden = { "Prices", "Photo", "IdCompany", "LastUpdate", "IdCategory" };

        public static void Map(RouteGroupBuilder api, Store store)
        {
            #region Connectors
            api.MapGet("/Common/Connectors/Families", () => Store.Ok("Families", Store.Array(store["connectorFamilies"])));

            api.MapGet("/Common/Connectors/Manufacturers", () => Store.Ok("Manufacturers", Store.Array(store["connectorManufacturers"])));

            api.MapGet("/Common/Connectors/List", (HttpRequest request) =>
            {
                var q = request.Query;
                if (!DateTime.TryParse(q["FromDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                    || !DateTime.TryParse(q["ToDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
                    return Store.Fail(400, "FromDate and ToDate are required (yyyy-MM-dd)");
                var reference = (string)q["Reference"];
                var found = store.All("connectors").Where(c =>
                {
                    var updated = DateTime.Parse((string)c["LastUpdate"], CultureInfo.InvariantCulture);
                    return updated >= from && updated <= to
                        && (string.IsNullOrEmpty(reference) || ((string)c["Reference"]).Contains(reference.Trim(), StringComparison.OrdinalIgnoreCase))
                        && Matches(q["IdFamily"], c["Family"]?["Id"])
                        && Matches(q["IdSubfamily"], c["SubFamily"]?["Id"])
                        && Matches(q["IdColor"], c["Color"]?["Id"])
                        && Matches(q["Cavities"], c["Cavities"])
                        && Matches(q["IdTerminal"], c["Gender"]?["Id"])
                        && Matches(q["IdCompany"], c["IdCompany"])
                        && (string.IsNullOrEmpty(q["Sealed"]) || string.Equals((string)q["Sealed"], c["Sealed"].ToString(), StringComparison.OrdinalIgnoreCase));
                }).OrderBy(c => (string)c["Reference"], StringComparer.OrdinalIgnoreCase).ToList();
                var offset = int.TryParse(q["Offset"], out var o) ? Math.Max(0, o) : 0;
                var limit = int.TryParse(q["Limit"], out var l) && l > 0 ? l : found.Count;
                return Store.Ok("Connectors", Lean(found.Skip(offset).Take(limit)));
            });

            api.MapGet("/Common/Connectors/Photo", (int idImage) =>
            {
                var connector = store.All("connectors").FirstOrDefault(c => Items(c, "Images").Any(i => (int)i["Id"] == idImage));
                if (connector == null)
                    return Store.Fail(404, "Unknown image " + idImage);
                var image = Items(connector, "Images").First(i => (int)i["Id"] == idImage);
                var file = File(store, ConnectorImagePath(connector, image));
                return Store.Ok("Photo", new JsonObject { ["Contents"] = (string)file?["Contents"] ?? "" });
            });

            api.MapGet("/Common/Connectors/Attachment", (int idAttachment) =>
            {
                foreach (var connector in store.All("connectors"))
                    foreach (var document in Items(connector, "Documents").Where(d => (int)d["Id"] == idAttachment))
                        return PdfFile((string)document["Name"], (string)document["Name"], "Connector: " + connector["Reference"],
                            "Category: " + document["Type"]?["Name"], "Owner: " + document["Owner"]?["Name"]);
                return NotFound("Unknown attachment " + idAttachment);
            });

            // The connector's WINTESTEM visual aids, zipped.
            api.MapGet("/Common/Connectors/wttvisualaids", (int idConnector) =>
            {
                var connector = store.All("connectors").FirstOrDefault(c => (int)c["Id"] == idConnector);
                if (connector == null)
                    return NotFound("Unknown connector " + idConnector);
                var files = Items(connector, "Images").Where(i => (string)i["Type"] == "WINTESTEM")
                    .Select(i => (Name: (string)i["FileName"], File: File(store, ConnectorImagePath(connector, i)))).Where(f => f.File != null).ToList();
                if (files.Count == 0)
                    return NotFound("Connector " + connector["Reference"] + " has no visual aids");
                using var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (var (name, file) in files)
                    {
                        using var entry = archive.CreateEntry(name).Open();
                        var bytes = Convert.FromBase64String((string)file["Contents"]);
                        entry.Write(bytes, 0, bytes.Length);
                    }
                }
                return Results.File(zip.ToArray(), "application/zip", connector["Reference"] + ".zip");
            });

            // A stored file by its path (pictures of connectors and others).
            api.MapGet("/Images.aspx", (string filepath) =>
            {
                var file = File(store, filepath);
                if (file == null)
                    return NotFound("No file " + filepath);
                var type = filepath.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                return Results.File(Convert.FromBase64String((string)file["Contents"]), type);
            });
            #endregion

            #region Catalogue
            api.MapGet("/Sales/Categories/List", () => Store.Ok("Categories", Store.Array(store["salesCategories"])));

            api.MapGet("/Sales/Plants/Currencies", () =>
                Store.Ok("Currencies", Lean(store.All("salesPlantCurrencies"), "Rate")));

            api.MapGet("/Sales/Articles/List", (int? idCategory, string reference) =>
            {
                var sales = store.All("articles").Where(a => a["Category"] != null);
                if (idCategory != null)
                    return Store.Ok("Articles", Lean(sales.Where(a => (int)a["Category"]["Id"] == idCategory)));
                if (string.IsNullOrWhiteSpace(reference))
                    return Store.Fail(400, "IdCategory or Reference is required");
                var found = sales.Where(a => ((string)a["Reference"]).Contains(reference.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(a => !string.Equals((string)a["Reference"], reference.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count == 0)
                    return Store.Fail(742, "There are no articles with this Reference to show");
                return Store.Ok("Articles", Lean(found));
            });

            // Reference is a comma-separated list; articles without prices are left out.
            api.MapGet("/Sales/Articles/Prices", (string plant, string currency, string reference) =>
                Priced(store, plant, currency, ((reference ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    .Select(r => store.All("articles").FirstOrDefault(a => string.Equals((string)a["Reference"], r, StringComparison.OrdinalIgnoreCase)))
                    .Where(a => a != null),
                    a => new JsonObject { ["Article"] = new JsonObject { ["Id"] = (int)a["Id"], ["Reference"] = (string)a["Reference"], ["Name"] = (string)a["Name"] } }));

            api.MapGet("/Warehouse/Articles/Photo", (int idArticle) =>
                CommonApi.Photo(store.All("articles").FirstOrDefault(a => (int)a["Id"] == idArticle)));

            api.MapGet("/Warehouse/Articles/Attachment", (int idAttachment) =>
            {
                foreach (var article in store.All("articles"))
                    foreach (var attachment in Items(article, "Attachments").Where(d => (int)d["Id"] == idAttachment))
                        return PdfFile((string)attachment["DisplayFileName"], (string)attachment["DisplayFileName"], "Article: " + article["Reference"] + " " + article["Name"],
                            "Type: " + attachment["Type"], (string)attachment["Description"]);
                return NotFound("Unknown attachment " + idAttachment);
            });

            api.MapGet("/Sales/Templates/List", () => Store.Ok("Templates", Store.Array(store["moduleTemplates"])));

            api.MapGet("/Sales/Modules/List", (int? idTemplate) =>
                Store.Ok("Modules", Lean(store.All("modules").Where(m => idTemplate == null || (int)m["Template"]["Id"] == idTemplate))));

            api.MapGet("/Sales/Modules/Prices", (string plant, string currency) =>
                Priced(store, plant, currency, store.All("modules"), m => new JsonObject
                {
                    ["Module"] = new JsonObject { ["Id"] = (int)m["Id"], ["Reference"] = (string)m["Code"], ["Template"] = (string)m["Template"]["Name"], ["Name"] = (string)m["Name"] }
                }));

            // Modules' and detections' documents.
            api.MapGet("/Sales/Modules/Attachment", (int idAttachment) =>
            {
                foreach (var owner in store.All("modules").Concat(store.All("detections")))
                    foreach (var attachment in Items(owner, "Attachments").Where(d => (int)d["Id"] == idAttachment))
                        return PdfFile((string)attachment["FileName"], (string)attachment["FileName"], (string)(owner["Code"] ?? owner["Abbreviation"]) + " " + owner["Name"],
                            (string)attachment["Description"]);
                return NotFound("Unknown attachment " + idAttachment);
            });

            api.MapGet("/Sales/Detections/List", (int? idCategory, string reference) =>
                Store.Ok("Detections", Lean(store.All("detections").Where(d => (idCategory == null || (int)d["IdCategory"] == idCategory)
                    && (string.IsNullOrEmpty(reference) || ((string)d["Abbreviation"]).Contains(reference.Trim(), StringComparison.OrdinalIgnoreCase))))));

            api.MapGet("/Sales/Detections/Prices", (string plant, string currency) =>
                Priced(store, plant, currency, store.All("detections"), d => new JsonObject
                {
                    ["Detection"] = new JsonObject { ["Id"] = (int)d["Id"], ["Abbreviation"] = (string)d["Abbreviation"], ["Name"] = (string)d["Name"] }
                }));
            #endregion
        }

        // An optional numeric filter: empty matches everything.
        static bool Matches(string wanted, JsonNode value) =>
            string.IsNullOrEmpty(wanted) || value != null && value.ToString() == wanted.Trim();

        static IEnumerable<JsonObject> Items(JsonObject owner, string name) =>
            owner[name] is JsonArray list ? list.Select(i => i.AsObject()) : Enumerable.Empty<JsonObject>();

        static JsonArray Lean(IEnumerable<JsonObject> items, params string[] hidden)
        {
            var copies = items.Select(i => (JsonObject)Store.Copy(i)).ToArray();
            foreach (var copy in copies)
                foreach (var field in Hidden.Concat(hidden))
                    copy.Remove(field);
            return new JsonArray(copies);
        }

        static string ConnectorImagePath(JsonObject connector, JsonObject image) =>
            "/Connector Visual Aids/Connectors/" + image["Type"] + "/" + connector["Reference"] + "/" + image["FileName"];

        static JsonObject File(Store store, string path) =>
            store.All("images").FirstOrDefault(f => string.Equals((string)f["Path"], path, StringComparison.OrdinalIgnoreCase));

        // The sale prices of the priced items for a plant in one of its sale currencies: the stored
        // euro amounts times the plant's rate; price lines of other plants are left out.
        static IResult Priced(Store store, string plant, string currency, IEnumerable<JsonObject> items, Func<JsonObject, JsonObject> head)
        {
            var plantCurrencies = store.All("salesPlantCurrencies").Where(p => string.Equals((string)p["Plant"]["Name"], plant, StringComparison.OrdinalIgnoreCase)).ToList();
            if (plantCurrencies.Count == 0)
                return Store.Fail(736, "Unknown plant " + plant);
            var sale = plantCurrencies.FirstOrDefault(p => string.Equals((string)p["SaleCurrency"], currency, StringComparison.OrdinalIgnoreCase));
            var money = store.All("currencies").FirstOrDefault(c => string.Equals((string)c["Code"], currency, StringComparison.OrdinalIgnoreCase));
            if (sale == null || money == null)
                return Store.Fail(737, "Currency " + currency + " not supported by plant " + plant);
            var rate = (double)sale["Rate"];
            var salePrices = new JsonArray();
            foreach (var item in items)
            {
                var prices = new JsonArray();
                foreach (var price in Items(item, "Prices").Where(p => (string)p["Plant"] == "<All>" || string.Equals((string)p["Plant"], plant, StringComparison.OrdinalIgnoreCase)))
                {
                    var line = (JsonObject)Store.Copy(price);
                    line["Amount"] = Math.Round((double)price["Amount"] * rate, 2);
                    line["Currency"] = Store.Copy(money);
                    prices.Add(line);
                }
                if (prices.Count == 0)
                    continue;
                var entry = head(item);
                entry["Prices"] = prices;
                salePrices.Add(entry);
            }
            return Store.Ok("SalePrices", salePrices);
        }

        static IResult NotFound(string info) => Store.Fail(404, info, 404);

        // A document as a one-page PDF: its title, then its lines.
        static IResult PdfFile(string fileName, string title, params string[] lines) =>
            Results.File(Pdf.Build(lines.Prepend(title)), "application/pdf", fileName);
    }
}

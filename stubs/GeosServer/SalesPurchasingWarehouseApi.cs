// Stand-in for the ERP backend: the CRM, SRM and WMS paths (Sales/ contacts' photos and customer
// sites, Common/ car OEMs, Purchasing/Orders/ open orders, signatures, workflow transitions,
// comments, export and download of the order PDF, Warehouse/ categories, inventory, articles,
// packing boxes and their photos).
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class SalesPurchasingWarehouseApi
    {
        const int PurchaseOrdersWorkflow = 1;

        public static void Map(RouteGroupBuilder api, Store store)
        {
            #region Sales and Common

            api.MapGet("/Sales/Contacts/Photo", (int idContact) =>
                CommonApi.Photo(store.All("contacts").FirstOrDefault(c => (int)c["Id"] == idContact)));

            api.MapGet("/Sales/Customers/List", () => Store.Ok("Customers", Store.Array(store["customerSites"])));

            api.MapGet("/Common/Caroems/List", () => Store.Ok("Caroems", Store.Array(store["carOems"])));

            #endregion

            #region Purchasing/Orders

            // Open orders of the plants, with the rate that converts each order's currency to the
            // one asked for; Warehouse and Status narrow the list when given.
            api.MapGet("/Purchasing/Orders/ListOpen", (string plants, string currency, string warehouse, string status) =>
            {
                var target = Rate(store, currency);
                if (target == null)
                    return Store.Fail(404, "Unknown currency " + currency);
                var wantedPlants = HumanResourcesApi.List(plants);
                var wantedWarehouses = HumanResourcesApi.List(warehouse);
                var wantedStatus = HumanResourcesApi.List(status);
                var result = new JsonArray();
                lock (store.Lock)
                {
                    foreach (var order in store.All("purchaseOrders"))
                    {
                        if ((bool)order["IsClosed"] || !wantedPlants.Contains((string)order["TeltarexSite"]))
                            continue;
                        if (wantedWarehouses.Count > 0 && !wantedWarehouses.Contains((string)order["Warehouse"]))
                            continue;
                        if (wantedStatus.Count > 0 && !wantedStatus.Contains(((int)order["Status"]["Id"]).ToString()))
                            continue;
                        var row = new JsonObject();
                        foreach (var field in new[] { "Id", "Code", "Supplier", "Warehouse", "ExpectedDeliveryDate", "PaymentType", "Comments", "Amount", "Currency", "Status", "CreationDate", "ModificationDate", "TeltarexSite" })
                            row[field] = Store.Copy(order[field]);
                        row["ExchangeRate"] = Math.Round((Rate(store, (string)order["Currency"]) ?? 1) / target.Value, 4);
                        result.Add(row);
                    }
                }
                return Store.Ok("Orders", result);
            });

            api.MapGet("/Purchasing/Orders/Find", (string plant, string code) =>
            {
                lock (store.Lock)
                {
                    var order = store.All("purchaseOrders").FirstOrDefault(o => (string)o["TeltarexSite"] == plant && (string)o["Code"] == code);
                    if (order == null)
                        return Store.Fail(404, "Purchase order " + code + " not found in " + plant);
                    return Store.Ok("Orders", new JsonArray(Public(order)));
                }
            });

            // Signs approved orders of one plant; all of them or none.
            api.MapPut("/Purchasing/Orders/Sign", async (HttpRequest request, string idPO, string plantOwner) =>
            {
                var body = await Body(request);
                if (string.IsNullOrEmpty((string)body?["Signature"]) || string.IsNullOrEmpty((string)body["FullName"]))
                    return Store.Fail(400, "The signature and the signer's name are required");
                lock (store.Lock)
                {
                    var orders = new List<JsonObject>();
                    foreach (var id in HumanResourcesApi.List(idPO))
                    {
                        var order = FindOrder(store, id, plantOwner);
                        if (order == null)
                            return Store.Fail(404, "Purchase order " + id + " not found in " + plantOwner);
                        if ((int)order["Status"]["Id"] != 4)
                            return Store.Fail(409, "Purchase order " + order["Code"] + " is not approved");
                        orders.Add(order);
                    }
                    if (orders.Count == 0)
                        return Store.Fail(400, "No purchase order to sign");
                    foreach (var order in orders)
                    {
                        order["Status"] = StatusNode(store, 44);
                        order["Signature"] = Store.Copy(body);
                        order["ModificationDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                }
                return Store.Ok();
            });

            // Moves an order along the purchase orders workflow.
            api.MapPut("/Purchasing/Orders/Transition", async (HttpRequest request, int idPO, int idTransition, string plantOwner) =>
            {
                var body = await Body(request) ?? new JsonObject();
                lock (store.Lock)
                {
                    var order = FindOrder(store, idPO.ToString(), plantOwner);
                    if (order == null)
                        return Store.Fail(404, "Purchase order " + idPO + " not found in " + plantOwner);
                    var transition = Transitions(store).FirstOrDefault(t => (int)t["Id"] == idTransition);
                    if (transition == null)
                        return Store.Fail(404, "Unknown transition " + idTransition);
                    if ((int)transition["StatusStart"]["Id"] != (int)order["Status"]["Id"])
                        return Store.Fail(409, "Transition " + transition["Name"] + " is not allowed from status " + order["Status"]["Name"]);
                    if ((bool)transition["IsCommentRequired"] && string.IsNullOrWhiteSpace((string)body["Remarks"]))
                        return Store.Fail(400, "Transition " + transition["Name"] + " needs remarks");
                    if (idTransition == 3 && (bool?)order["Exported"] != true)
                        return Store.Fail(409, "Purchase order " + order["Code"] + " must be exported before it is sent");
                    order["Status"] = StatusNode(store, (int)transition["StatusEnd"]["Id"]);
                    order["ModificationDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                    var log = order["Changelog"] as JsonArray ?? new JsonArray();
                    log.Add(new JsonObject { ["IdTransition"] = idTransition, ["Remarks"] = (string)body["Remarks"] ?? "", ["CreationDate"] = (string)body["CreationDate"], ["CreatorId"] = (string)body["CreatorId"] });
                    order["Changelog"] = log;
                }
                return Store.Ok();
            });

            // Builds the order's PDF in the language asked; Download then serves it.
            api.MapGet("/Purchasing/Orders/Export", (int idPo, string plantOwner, string lang) =>
            {
                lock (store.Lock)
                {
                    var order = FindOrder(store, idPo.ToString(), plantOwner);
                    if (order == null)
                        return Store.Fail(404, "Purchase order " + idPo + " not found in " + plantOwner);
                    order["Exported"] = true;
                    order["ExportLang"] = lang ?? "en";
                }
                return Store.Ok();
            });

            api.MapGet("/Purchasing/Orders/Download", (int idPO, string plantOwner) =>
            {
                lock (store.Lock)
                {
                    var order = FindOrder(store, idPO.ToString(), plantOwner);
                    if (order == null || (bool?)order["Exported"] != true)
                        return Store.Fail(500, "The PDF of the purchase order does not exist", 400);
                    return Results.File(OrderPdf(order), "application/pdf", order["Code"] + ".pdf");
                }
            });

            // A comment on an order; PlantOwner is the plant or the warehouse of the order.
            api.MapPost("/Purchasing/Orders/Comments", async (HttpRequest request, int idPO, string plantOwner) =>
            {
                var body = await Body(request);
                var text = (string)body?["comment"];
                if (string.IsNullOrWhiteSpace(text))
                    return Store.Fail(400, "The comment is empty");
                lock (store.Lock)
                {
                    var order = store.All("purchaseOrders").FirstOrDefault(o => (int)o["Id"] == idPO && ((string)o["TeltarexSite"] == plantOwner || (string)o["Warehouse"] == plantOwner));
                    if (order == null)
                        return Store.Fail(404, "Purchase order " + idPO + " not found in " + plantOwner);
                    var userId = (int?)body["user_id"] ?? 0;
                    var user = store.All("users").FirstOrDefault(u => (int)u["Id"] == userId);
                    if (user == null)
                        return Store.Fail(404, "Unknown user " + userId);
                    if (!DateTime.TryParse((string)body["datetime"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var when))
                        return Store.Fail(400, "Wrong date " + body["datetime"]);
                    var name = user["FirstName"] + " " + user["LastName"];
                    var employee = user["LinkedEmployee"];
                    var comments = order["UserComments"] as JsonArray ?? new JsonArray();
                    comments.Add(new JsonObject
                    {
                        ["CreationTime"] = when.ToString("yyyy-MM-dd HH:mm"),
                        ["Contents"] = text,
                        ["Creator"] = new JsonObject
                        {
                            ["Id"] = userId,
                            ["FullName"] = name,
                            ["LinkedEmployee"] = new JsonObject { ["Id"] = (int)employee["Id"], ["FullName"] = name, ["Code"] = (string)employee["Code"] }
                        }
                    });
                    order["UserComments"] = comments;
                }
                return Store.Ok();
            });

            #endregion

            #region Warehouse

            api.MapGet("/Warehouse/Categories/List", () => Store.Ok("Categories", Store.Array(store["warehouseCategories"])));

            // Articles with a Stock are the warehouse's; WarehouseCategory is their category there.
            // Stock of a warehouse: the articles of a category (and its subcategories) or those
            // whose reference holds the text.
            api.MapGet("/Warehouse/Inventory/List", (string warehouse, int? idCategory, string reference) =>
            {
                var categories = idCategory == null ? null : CategoryAndBelow(store["warehouseCategories"], idCategory.Value, false);
                var result = new JsonArray();
                foreach (var article in store.All("articles").Where(a => a["Stock"] != null))
                {
                    var stock = article["Stock"]?[warehouse ?? ""];
                    if (stock == null)
                        continue;
                    if (categories != null && !categories.Contains((int)article["WarehouseCategory"]["Id"]))
                        continue;
                    if (reference != null && ((string)article["Reference"]).IndexOf(reference.Trim(), StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    if (categories == null && reference == null)
                        continue;
                    result.Add(new JsonObject
                    {
                        ["Id"] = (int)article["Id"],
                        ["Reference"] = (string)article["Reference"],
                        ["Description"] = (string)article["Name"],
                        ["Category"] = Store.Copy(article["WarehouseCategory"]),
                        ["Type"] = (string)article["Type"]["NameI18N"]["en"],
                        ["IsObsolete"] = (int)article["IsObsolete"],
                        ["Quantity"] = (int)stock["Quantity"],
                        ["MinQuantity"] = (int)stock["MinQuantity"],
                        ["MaxQuantity"] = (int)stock["MaxQuantity"]
                    });
                }
                if (result.Count == 0)
                    return Store.Fail(742, "There are no articles to show");
                return Store.Ok("Articles", result);
            });

            // One article by its exact reference, with its stock in the warehouse.
            api.MapGet("/Warehouse/Articles/Find", (string warehouse, string reference) =>
            {
                var article = store.All("articles").Where(a => a["Stock"] != null).FirstOrDefault(a => string.Equals((string)a["Reference"], reference?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (article == null)
                    return Store.Fail(742, "There are no articles to show");
                var found = (JsonObject)Store.Copy(article);
                found.Remove("Stock");
                found.Remove("Photo");
                found.Remove("WarehouseCategory");
                found["Category"] = Store.Copy(article["WarehouseCategory"]);
                var stock = article["Stock"]?[warehouse ?? ""];
                foreach (var field in new[] { "Quantity", "MinQuantity", "MaxQuantity", "LockedQuantity" })
                    found[field] = stock == null ? 0 : (int)stock[field];
                found["Locations"] = stock == null ? new JsonArray() : Store.Copy(stock["Locations"]);
                found["Forecast"] = stock == null ? new JsonArray() : Store.Copy(stock["Forecast"]);
                return Store.Ok("Articles", new JsonArray(found));
            });

            api.MapGet("/Warehouse/Boxes/List", (string warehouse) =>
            {
                lock (store.Lock)
                {
                    var boxes = store.All("packingBoxes").Where(b => (string)b["Warehouse"] == warehouse).Select(b =>
                    {
                        var copy = (JsonObject)Store.Copy(b);
                        copy.Remove("Warehouse");
                        foreach (var attachment in copy["Attachments"].AsArray())
                            attachment.AsObject().Remove("Data");
                        return (JsonNode)copy;
                    });
                    return Store.Ok("Boxes", new JsonArray(boxes.ToArray()));
                }
            });

            // A photo of a box, kept as sent.
            api.MapPost("/Warehouse/Boxes/Photo", async (HttpRequest request, string warehouse, int idBox) =>
            {
                if (!request.HasFormContentType)
                    return Store.Fail(400, "The photo is missing");
                var form = await request.ReadFormAsync();
                var file = form.Files.GetFile("File");
                if (file == null || file.Length == 0)
                    return Store.Fail(400, "The photo is missing");
                using var memory = new MemoryStream();
                await file.CopyToAsync(memory);
                lock (store.Lock)
                {
                    var box = store.All("packingBoxes").FirstOrDefault(b => (int)b["Id"] == idBox && (string)b["Warehouse"] == warehouse);
                    if (box == null)
                        return Store.Fail(404, "Box " + idBox + " not found in " + warehouse);
                    var attachments = box["Attachments"].AsArray();
                    var id = attachments.Select(a => (int)a["Id"]).DefaultIfEmpty(0).Max() + 1;
                    attachments.Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["FileName"] = file.FileName,
                        ["Type"] = new JsonObject { ["Id"] = 1, ["Name"] = "Image" },
                        ["Data"] = Convert.ToBase64String(memory.ToArray())
                    });
                }
                return Store.Ok();
            });

            #endregion
        }

        static async Task<JsonObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        // The value in euros of one unit of the currency, null when unknown.
        static double? Rate(Store store, string code) =>
            (double?)store.All("poExchangeRates").FirstOrDefault(r => (string)r["Code"] == code)?["InEuros"];

        static JsonObject FindOrder(Store store, string id, string plantOwner) =>
            store.All("purchaseOrders").FirstOrDefault(o => ((int)o["Id"]).ToString() == id && (string)o["TeltarexSite"] == plantOwner);

        static IEnumerable<JsonObject> Transitions(Store store) =>
            store.All("workflows").Where(w => (int)w["Id"] == PurchaseOrdersWorkflow).SelectMany(w => w["Transitions"].AsArray().Select(t => t.AsObject()));

        static JsonObject StatusNode(Store store, int id)
        {
            var status = Transitions(store).SelectMany(t => new[] { t["StatusStart"], t["StatusEnd"] }).First(s => (int)s["Id"] == id);
            return new JsonObject { ["Id"] = id, ["Name"] = (string)status["Name"] };
        }

        // The order as the app reads it, without what the backend keeps for itself.
        static JsonNode Public(JsonObject order)
        {
            var copy = (JsonObject)Store.Copy(order);
            foreach (var field in new[] { "Exported", "ExportLang", "Signature", "Changelog" })
                copy.Remove(field);
            return copy;
        }

        static HashSet<int> CategoryAndBelow(JsonArray categories, int id, bool inside)
        {
            var result = new HashSet<int>();
            foreach (var category in categories ?? new JsonArray())
            {
                var here = inside || (int)category["Id"] == id;
                if (here)
                    result.Add((int)category["Id"]);
                result.UnionWith(CategoryAndBelow(category["SubCategories"] as JsonArray, id, here));
            }
            return result;
        }

        #region PDF

        // A one-page PDF listing the order: header, supplier, lines and total.
        static byte[] OrderPdf(JsonObject order)
        {
            var spanish = (string)order["ExportLang"] == "es";
            var lines = new List<string>
            {
                (spanish ? "Pedido de compra " : "Purchase order ") + order["Code"],
                (spanish ? "Proveedor: " : "Supplier: ") + order["Supplier"]["RegisteredName"],
                (spanish ? "Almacen: " : "Warehouse: ") + order["Warehouse"] + "   " + (spanish ? "Fecha: " : "Date: ") + order["CreationDate"],
                ""
            };
            foreach (var item in order["Items"].AsArray())
                lines.Add(item["Articles"]["Reference"] + "  " + item["Qty"] + " x " + ((double)item["UnitPrice"]).ToString(CultureInfo.InvariantCulture) + " = " + ((double)item["TotalPrice"]).ToString(CultureInfo.InvariantCulture));
            lines.Add("");
            lines.Add("Total: " + ((double)order["Amount"]).ToString(CultureInfo.InvariantCulture) + " " + order["Currency"]);
            if (order["Signature"] != null)
                lines.Add((spanish ? "Firmado por " : "Signed by ") + order["Signature"]["FullName"] + " " + order["Signature"]["DateTime"]);
            return Pdf.Build(lines);
        }

        #endregion
    }
}

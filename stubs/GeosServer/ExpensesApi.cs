// Stand-in for the ERP backend: an employee's expenses and expense reports (Accounting/Employees/
// Expenses..., ExpenseReports...), the companies' meal budgets, currency rates, the customer and
// supplier contacts that attend an expense, and the workflows (Common/Workflows/List, any workflow
// of the seed's "workflows" collection).
// Expenses and reports are kept as the app sends them (ids of types, currencies ...) and shown
// with those ids looked up in the seed; expenses come newest first. Seed dates are given in days
// before today (DaysAgo ...), so the made-up data stays recent. A receipt's text is read from the
// picture's PNG text chunks (this stand-in has no character recognition); the mails the backend
// would send are kept in the "mails" collection, which ExpenseReports/Mails shows (the app never
// asks for it: it is there to check what was sent).
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GeosServer
{
    public static class ExpensesApi
    {
        // Workflow 5 (expense reports): the statuses in which the employee may still change a report.
        static readonly int[] OpenReportStatuses = { 21, 39 };
        const int ReportSent = 22;
        const int ExpenseDraft = 1543;
        const int ExpenseSubmitted = 1544;

        // Attendee types: employee, supplier, customer, somebody unknown.
        static readonly Dictionary<int, string> AttendeeTypes = new Dictionary<int, string>
        {
            { 316, "Employee" }, { 317, "Supplier" }, { 318, "Customer" }, { 1913, "Unknown" }
        };

        public static void Map(RouteGroupBuilder api, Store store)
        {
            ResolveSeedDates(store);

            #region Expenses

            api.MapGet("/Accounting/Employees/Expenses", (string fromDate, int idEmployee, string toDate, int? idCurrency, int? idExpense) =>
            {
                var from = Date(fromDate);
                var to = string.IsNullOrEmpty(toDate) ? DateTime.MaxValue : Date(toDate);
                lock (store.Lock)
                {
                    var list = store.All("expenses")
                        .Where(e => (int)e["EmployeeId"] == idEmployee)
                        .Where(e => idExpense == null || (int)e["Id"] == idExpense)
                        .Where(e => idCurrency == null || (int)e["CurrencyId"] == idCurrency)
                        .Where(e => Date((string)e["Date"]) >= from && Date((string)e["Date"]) <= to)
                        .OrderByDescending(e => (string)e["Date"] + " " + (string)e["Time"])
                        .Select(e => (JsonNode)ShowExpense(store, e));
                    return Store.Ok("Expenses", new JsonArray(list.ToArray()));
                }
            });

            api.MapPost("/Accounting/Employees/Expenses", async (int idEmployee, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    if (Employee(store, idEmployee) == null)
                        return Store.Fail(404, "Unknown employee " + idEmployee);
                    var error = CheckExpense(store, body);
                    if (error != null)
                        return error;
                    var expense = new JsonObject
                    {
                        ["Id"] = store.NextId("expenses"),
                        ["EmployeeId"] = idEmployee,
                        ["StatusId"] = ExpenseDraft,
                        ["Attendees"] = new JsonArray(),
                        ["Attachments"] = new JsonArray(),
                        ["CreationDate"] = (string)body["CreationDate"],
                        ["CreatorId"] = (int?)body["CreatorId"]
                    };
                    SetExpenseFields(expense, body);
                    store["expenses"].Add(expense);
                    return Store.Ok("Expense", new JsonObject { ["id"] = (int)expense["Id"] });
                }
            });

            api.MapPut("/Accounting/Employees/Expenses", async (int idExpense, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var expense = FindExpense(store, idExpense);
                    if (expense == null)
                        return Store.Fail(404, "Unknown expense " + idExpense);
                    var locked = LockedByReport(store, expense);
                    if (locked != null)
                        return locked;
                    var error = CheckExpense(store, body);
                    if (error != null)
                        return error;
                    SetExpenseFields(expense, body);
                    expense["ModificationDate"] = (string)body["ModificationDate"];
                    expense["ModifierId"] = (int?)body["ModifierId"];
                    return Store.Ok();
                }
            });

            api.MapDelete("/Accounting/Employees/Expenses", (int idExpense) =>
            {
                lock (store.Lock)
                {
                    var expense = FindExpense(store, idExpense);
                    if (expense == null)
                        return Store.Fail(404, "Unknown expense " + idExpense);
                    var report = ReportOf(store, idExpense);
                    if (report != null)
                        return Store.Fail(409, "The expense belongs to the report " + Code(report) + "; take it out of the report first");
                    store["expenses"].Remove(expense);
                    return Store.Ok();
                }
            });

            api.MapPost("/Accounting/Employees/Expenses/Attendees", async (int idExpense, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var expense = FindExpense(store, idExpense);
                    if (expense == null)
                        return Store.Fail(404, "Unknown expense " + idExpense);
                    var locked = LockedByReport(store, expense);
                    if (locked != null)
                        return locked;
                    var type = (int?)body["TypeId"] ?? 0;
                    var person = (int?)body["PersonId"];
                    if (!AttendeeTypes.ContainsKey(type))
                        return Store.Fail(400, "Unknown attendee type " + type);
                    if (type != 1913 && Person(store, type, person) == null)
                        return Store.Fail(404, "Unknown " + AttendeeTypes[type].ToLowerInvariant() + " " + person);
                    var id = store.All("expenses").SelectMany(e => e["Attendees"].AsArray()).Select(a => (int)a["Id"]).DefaultIfEmpty(5000).Max() + 1;
                    expense["Attendees"].AsArray().Add(new JsonObject { ["Id"] = id, ["TypeId"] = type, ["PersonId"] = person });
                    return Store.Ok();
                }
            });

            api.MapDelete("/Accounting/Employees/Expenses/Attendees", (int idAttendee) =>
            {
                lock (store.Lock)
                {
                    foreach (var expense in store.All("expenses"))
                    {
                        var attendee = expense["Attendees"].AsArray().FirstOrDefault(a => (int)a["Id"] == idAttendee);
                        if (attendee == null)
                            continue;
                        var locked = LockedByReport(store, expense);
                        if (locked != null)
                            return locked;
                        expense["Attendees"].AsArray().Remove(attendee);
                        return Store.Ok();
                    }
                    return Store.Fail(404, "Unknown attendee " + idAttendee);
                }
            });

            // Multipart: CreationDate, TypeId (1570 receipt, 1571 invoice), CreatorId, File.
            api.MapPost("/Accounting/Employees/Expenses/Attachments", async (int idExpense, HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Store.Fail(400, "A multipart form is expected");
                var form = await request.ReadFormAsync();
                var file = form.Files["File"];
                if (file == null || file.Length == 0)
                    return Store.Fail(400, "No file was sent");
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                lock (store.Lock)
                {
                    var expense = FindExpense(store, idExpense);
                    if (expense == null)
                        return Store.Fail(404, "Unknown expense " + idExpense);
                    var locked = LockedByReport(store, expense);
                    if (locked != null)
                        return locked;
                    var id = store.All("expenses").SelectMany(e => e["Attachments"].AsArray()).Select(a => (int)a["Id"]).DefaultIfEmpty(6000).Max() + 1;
                    expense["Attachments"].AsArray().Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["FileName"] = file.FileName,
                        ["TypeId"] = int.TryParse(form["TypeId"], out var type) ? type : 1570,
                        ["ContentType"] = ContentType(bytes.ToArray()),
                        ["Content"] = Convert.ToBase64String(bytes.ToArray()),
                        ["CreationDate"] = (string)form["CreationDate"],
                        ["CreatorId"] = (string)form["CreatorId"]
                    });
                    return Store.Ok();
                }
            });

            api.MapGet("/Accounting/Employees/Expenses/Attachments", (int idAttachment) =>
            {
                lock (store.Lock)
                {
                    var attachment = Attachment(store, idAttachment).attachment;
                    if (attachment == null)
                        return Results.NotFound();
                    return Results.File(Convert.FromBase64String((string)attachment["Content"]), (string)attachment["ContentType"], (string)attachment["FileName"]);
                }
            });

            api.MapDelete("/Accounting/Employees/Expenses/Attachments", (int idAttachment) =>
            {
                lock (store.Lock)
                {
                    var (expense, attachment) = Attachment(store, idAttachment);
                    if (attachment == null)
                        return Store.Fail(404, "Unknown attachment " + idAttachment);
                    var locked = LockedByReport(store, expense);
                    if (locked != null)
                        return locked;
                    expense["Attachments"].AsArray().Remove(attachment);
                    return Store.Ok();
                }
            });

            // Reads the receipt's printed text (the picture's PNG text chunks) and picks the
            // vendor (first line), date, time, total and currency out of it.
            api.MapPost("/Accounting/Employees/Expenses/Ocr", async (string lang, HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Store.Fail(400, "A multipart form is expected");
                var form = await request.ReadFormAsync();
                var image = form.Files["Image"];
                if (image == null || image.Length == 0)
                    return Store.Fail(400, "No image was sent");
                using var bytes = new MemoryStream();
                await image.CopyToAsync(bytes);
                // Only the PNG's tEXt chunks are read here, never its pixels. So a JPEG photo, or
                // a PNG without such chunks, gets the 422 answer whatever the receipt shows, where
                // character recognition would read the printed text.
                var text = PngText(bytes.ToArray());
                if (string.IsNullOrWhiteSpace(text))
                    return Store.Fail(422, "No text was found on the receipt");
                lock (store.Lock)
                    return Store.Ok("Expense", new JsonObject { ["ParsedText"] = text, ["ProcessedFields"] = ReceiptFields(store, text) });
            });

            #endregion

            #region Expense reports

            // Reports created (CreationDate) in the period.
            api.MapGet("/Accounting/Employees/ExpenseReports", (string fromDate, string toDate, int idEmployee) =>
            {
                var from = Date(fromDate);
                var to = Date(toDate);
                lock (store.Lock)
                {
                    var list = store.All("expenseReports")
                        .Where(r => (int)r["EmployeeId"] == idEmployee)
                        .Where(r => Date((string)r["CreationDate"]) >= from && Date((string)r["CreationDate"]) <= to)
                        .Select(r => (JsonNode)ShowReport(store, r));
                    return Store.Ok("ExpenseReports", new JsonArray(list.ToArray()));
                }
            });

            api.MapPost("/Accounting/Employees/ExpenseReports", async (int idEmployee, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    if (Employee(store, idEmployee) == null)
                        return Store.Fail(404, "Unknown employee " + idEmployee);
                    var report = new JsonObject
                    {
                        ["Id"] = store.NextId("expenseReports"),
                        ["EmployeeId"] = idEmployee,
                        ["StatusId"] = OpenReportStatuses[0],
                        ["CreationDate"] = (string)body["CreationDate"],
                        ["CreatorId"] = (int?)body["CreatorId"]
                    };
                    var error = CheckReport(store, report, body);
                    if (error != null)
                        return error;
                    SetReportFields(report, body);
                    store["expenseReports"].Add(report);
                    return Store.Ok("ExpenseReport", new JsonObject { ["id"] = (int)report["Id"] });
                }
            });

            api.MapPut("/Accounting/Employees/ExpenseReports", async (int idExpenseReport, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var report = FindReport(store, idExpenseReport);
                    if (report == null)
                        return Store.Fail(404, "Unknown expense report " + idExpenseReport);
                    if (!OpenReportStatuses.Contains((int)report["StatusId"]))
                        return Store.Fail(409, "The report " + Code(report) + " can no longer be changed");
                    var error = CheckReport(store, report, body);
                    if (error != null)
                        return error;
                    SetReportFields(report, body);
                    report["ModificationDate"] = (string)body["ModificationDate"];
                    report["ModifierId"] = (int?)body["ModifierId"];
                    return Store.Ok();
                }
            });

            // Deletes the report with the expenses it still holds.
            api.MapDelete("/Accounting/Employees/ExpenseReports", (int idExpenseReport) =>
            {
                lock (store.Lock)
                {
                    var report = FindReport(store, idExpenseReport);
                    if (report == null)
                        return Store.Fail(404, "Unknown expense report " + idExpenseReport);
                    if (!OpenReportStatuses.Contains((int)report["StatusId"]))
                        return Store.Fail(409, "The report " + Code(report) + " can no longer be deleted");
                    foreach (var id in Ids(report["ExpenseIdList"]))
                    {
                        var expense = FindExpense(store, id);
                        if (expense != null)
                            store["expenses"].Remove(expense);
                    }
                    store["expenseReports"].Remove(report);
                    return Store.Ok();
                }
            });

            // Builds the report's PDF from its stored data and keeps it for the mail.
            api.MapGet("/Accounting/Employees/ExpenseReports/Export", (int idExpenseReport, string lang) =>
            {
                lock (store.Lock)
                {
                    var report = FindReport(store, idExpenseReport);
                    if (report == null)
                        return Store.Fail(404, "Unknown expense report " + idExpenseReport);
                    report["Export"] = new JsonObject
                    {
                        ["FileName"] = Code(report) + ".pdf",
                        ["Lang"] = lang,
                        ["Content"] = Convert.ToBase64String(ReportPdf(store, report, lang))
                    };
                    return Store.Ok();
                }
            });

            api.MapPut("/Accounting/Employees/ExpenseReports/Sign", async (int idExpenseReport, string signatory, HttpRequest request) =>
            {
                var body = await Body(request);
                byte[] signature;
                try
                {
                    signature = Convert.FromBase64String((string)body["Signature"] ?? "");
                }
                catch (FormatException)
                {
                    return Store.Fail(400, "The signature is not a picture");
                }
                if (signature.Length < 8 || signature[0] != 0x89 || signature[1] != (byte)'P')
                    return Store.Fail(400, "The signature is not a picture");
                lock (store.Lock)
                {
                    var report = FindReport(store, idExpenseReport);
                    if (report == null)
                        return Store.Fail(404, "Unknown expense report " + idExpenseReport);
                    if (!OpenReportStatuses.Contains((int)report["StatusId"]))
                        return Store.Fail(409, "The report " + Code(report) + " has already been sent");
                    var signatures = (report["Signatures"] ??= new JsonObject()).AsObject();
                    signatures[signatory ?? "Employee"] = new JsonObject
                    {
                        ["DateTime"] = (string)body["DateTime"],
                        ["FullName"] = (string)body["FullName"],
                        ["Signature"] = (string)body["Signature"]
                    };
                    return Store.Ok();
                }
            });

            // Sends the exported, signed report to HR: the mail is kept, the report and its
            // expenses become sent.
            api.MapPost("/Accounting/Employees/ExpenseReports/Send", async (int idExpenseReport, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var report = FindReport(store, idExpenseReport);
                    if (report == null)
                        return Store.Fail(404, "Unknown expense report " + idExpenseReport);
                    if (!OpenReportStatuses.Contains((int)report["StatusId"]))
                        return Store.Fail(409, "The report " + Code(report) + " has already been sent");
                    if (report["Export"] == null)
                        return Store.Fail(409, "The report " + Code(report) + " has not been exported");
                    if (report["Signatures"]?["Employee"] == null)
                        return Store.Fail(409, "The report " + Code(report) + " has not been signed");
                    if (string.IsNullOrWhiteSpace((string)body["TO"]))
                        return Store.Fail(400, "No recipient");
                    store["mails"].Add(new JsonObject
                    {
                        ["Source"] = (string)body["Source"],
                        ["TO"] = (string)body["TO"],
                        ["CC"] = (string)body["CC"],
                        ["Subject"] = (string)body["Subject"],
                        ["Body"] = (string)body["Body"],
                        ["IsHtmlBody"] = (string)body["IsHtmlBody"],
                        ["Attachment"] = (string)report["Export"]["FileName"],
                        ["IdExpenseReport"] = idExpenseReport
                    });
                    report["StatusId"] = ReportSent;
                    foreach (var id in Ids(report["ExpenseIdList"]))
                    {
                        var expense = FindExpense(store, id);
                        if (expense != null)
                            expense["StatusId"] = ExpenseSubmitted;
                    }
                    return Store.Ok();
                }
            });

            // The mails sent for a report.
            api.MapGet("/Accounting/Employees/ExpenseReports/Mails", (int idExpenseReport) =>
            {
                lock (store.Lock)
                    return Store.Ok("Mails", Store.Array(store.All("mails").Where(m => (int?)m["IdExpenseReport"] == idExpenseReport)));
            });

            #endregion

            #region Lookups

            api.MapGet("/Accounting/Companies/MealBudget", () =>
            {
                lock (store.Lock)
                    return Store.Ok("MealBudgets", Store.Array(store["mealBudgets"]));
            });

            // One rate a day of the period for every pair of currencies, from their value in euros.
            api.MapGet("/Sales/Currencies/Rates", (string fromDate, string toDate) =>
            {
                var from = Date(fromDate);
                var to = Date(toDate);
                if (to < from)
                    return Store.Fail(400, "ToDate is before FromDate");
                var result = new JsonArray();
                lock (store.Lock)
                {
                    var rates = store.All("currencyRates").ToList();
                    // PerEuro is one fixed number per currency, so each day of the period repeats
                    // the same rates. For example, a at 1.25 and b at 1.0 per euro give a to b as
                    // 0.8 on every day, and b to a as 1.25.
                    for (var day = from; day <= to; day = day.AddDays(1))
                        foreach (var a in rates)
                            foreach (var b in rates.Where(b => b != a))
                                result.Add(new JsonObject
                                {
                                    ["ConversionDate"] = day.ToString("yyyy-MM-dd"),
                                    ["ConversionRate"] = Math.Round((double)b["PerEuro"] / (double)a["PerEuro"], 6),
                                    ["CurrencyFrom"] = (string)a["Code"],
                                    ["CurrencyTo"] = (string)b["Code"]
                                });
                }
                return Store.Ok("CurrenciesRate", result);
            });

            api.MapGet("/Sales/Contacts/List", (string plants) =>
            {
                lock (store.Lock)
                    return Store.Ok("Contacts", Store.Array(OfPlants(store.All("contacts"), plants)));
            });

            api.MapGet("/Purchasing/Contacts/List", (string plants) =>
            {
                lock (store.Lock)
                    return Store.Ok("Suppliers", Store.Array(OfPlants(store.All("suppliers"), plants)));
            });

            api.MapGet("/Common/Workflows/List", (int idWorkflow) =>
            {
                lock (store.Lock)
                {
                    var list = store.All("workflows").Where(w => (int)w["Id"] == idWorkflow).ToList();
                    if (list.Count == 0)
                        return Store.Fail(404, "Unknown workflow " + idWorkflow);
                    return Store.Ok("Workflows", Store.Array(list));
                }
            });

            #endregion
        }

        #region Showing expenses and reports

        // An expense as the app reads it (Models/Item.cs Expense).
        static JsonObject ShowExpense(Store store, JsonObject e)
        {
            var report = ReportOf(store, (int)e["Id"]);
            var type = Value(store, 85, (int)e["TypeId"]);
            var category = Value(store, 88, CategoryOf(store, (int)e["TypeId"]));
            var status = Value(store, 86, (int)e["StatusId"]);
            var location = e["Location"] as JsonObject;
            var country = location?["CountryId"] == null ? null : store.All("countries").FirstOrDefault(c => (int)c["Id"] == (int)location["CountryId"]);
            var creator = store.All("users").FirstOrDefault(u => (int)u["Id"] == ((int?)e["CreatorId"] ?? 0));
            var attendees = e["Attendees"].AsArray().Select(a => (JsonNode)new JsonObject
            {
                ["Id"] = (int)a["Id"],
                ["Type"] = AttendeeTypes[(int)a["TypeId"]],
                ["Person"] = ShowPerson(store, (int)a["TypeId"], (int?)a["PersonId"])
            }).ToArray();
            var attachments = e["Attachments"].AsArray().Select(a => (JsonNode)new JsonObject
            {
                ["Id"] = (int)a["Id"],
                ["FileName"] = (string)a["FileName"],
                ["Type"] = new JsonObject { ["Id"] = (int)a["TypeId"], ["Name"] = (int)a["TypeId"] == 1570 ? "Receipt" : "Invoice" }
            }).ToArray();
            return new JsonObject
            {
                ["Id"] = (int)e["Id"],
                ["Date"] = (string)e["Date"],
                ["Time"] = (string)e["Time"],
                ["Employee"] = new JsonObject { ["Id"] = (int)e["EmployeeId"] },
                ["Type"] = new JsonObject { ["Id"] = (int)type["Id"], ["Name"] = (string)type["Name"] },
                ["Category"] = new JsonObject { ["Id"] = (int)category["Id"], ["Name"] = (string)category["Name"], ["Name_I18N"] = Store.Copy(category["Name_I18N"]) },
                ["Summary"] = (string)e["Summary"],
                ["Amount"] = (double)e["Amount"],
                ["Tip"] = (double)e["Tip"],
                ["Currency"] = CurrencyNode(store, (int)e["CurrencyId"]),
                ["PaymentMethod"] = new JsonObject { ["Id"] = (int)e["PaymentMethodId"], ["Name"] = (string)Value(store, 84, (int)e["PaymentMethodId"])["Name"] },
                ["Remarks"] = (string)e["Remarks"] ?? "",
                // No attachments or attendees come as null, not as an empty list.
                ["Attachments"] = attachments.Length == 0 ? null : new JsonArray(attachments),
                ["Attendees"] = attendees.Length == 0 ? null : new JsonArray(attendees),
                ["Location"] = new JsonObject
                {
                    ["Address"] = (string)location?["Address"] ?? "",
                    ["City"] = (string)location?["City"] ?? "",
                    ["Country"] = Store.Copy(country),
                    ["Latitude"] = (double?)location?["Latitude"] ?? 0,
                    ["Longitude"] = (double?)location?["Longitude"] ?? 0
                },
                ["CreationDate"] = (string)e["CreationDate"],
                ["Creator"] = new JsonObject { ["Name"] = creator == null ? "" : (string)creator["FirstName"] + " " + (string)creator["LastName"], ["Platform"] = "Mobile" },
                ["ModificationDate"] = (string)e["ModificationDate"],
                ["Modifier"] = e["ModifierId"]?.ToString(),
                ["Status"] = new JsonObject { ["Id"] = (int)status["Id"], ["Name"] = (string)status["Name"], ["Color"] = (string)status["HtmlColor"] },
                ["LinkedReport"] = report == null ? null : new JsonObject { ["Id"] = (int)report["Id"], ["Status"] = ReportStatus(store, (int)report["StatusId"]) }
            };
        }

        static JsonObject ShowPerson(Store store, int type, int? id)
        {
            var person = Person(store, type, id);
            if (person == null)
                return null;
            var shown = new JsonObject { ["Id"] = (int)person["Id"], ["FirstName"] = (string)person["FirstName"], ["LastName"] = (string)person["LastName"] };
            if (type == 316)
                shown["Photo"] = (string)person["Code"] + ".png";
            return shown;
        }

        // A report as the app reads it (Models/GEOSExpenseGetModel.cs ReportModel).
        static JsonObject ShowReport(Store store, JsonObject r)
        {
            var company = store.All("companies").FirstOrDefault(c => (int)c["Id"] == (int)r["CompanyId"]);
            var reason = Value(store, 104, (int)r["ReasonId"]);
            var creator = store.All("users").FirstOrDefault(u => (int)u["Id"] == ((int?)r["CreatorId"] ?? 0));
            var modifier = store.All("users").FirstOrDefault(u => (int)u["Id"] == ((int?)r["ModifierId"] ?? 0));
            var status = ReportStatus(store, (int)r["StatusId"]);
            var expenses = Ids(r["ExpenseIdList"]).Select(id => FindExpense(store, id)).Where(e => e != null).Select(e => (JsonNode)new JsonObject
            {
                ["Id"] = (int)e["Id"],
                ["Date"] = (string)e["Date"],
                ["Time"] = (string)e["Time"],
                ["Type"] = new JsonObject { ["Id"] = (int)e["TypeId"], ["Name"] = (string)Value(store, 85, (int)e["TypeId"])["Name"] },
                ["Category"] = CategoryNode(store, (int)e["TypeId"]),
                ["Summary"] = (string)e["Summary"],
                ["Amount"] = (double)e["Amount"],
                ["Tip"] = (double)e["Tip"],
                ["PaymentMethod"] = new JsonObject { ["Id"] = (int)e["PaymentMethodId"], ["Name"] = (string)Value(store, 84, (int)e["PaymentMethodId"])["Name"] },
                ["Remarks"] = (string)e["Remarks"] ?? "",
                ["Attachment"] = e["Attachments"].AsArray().Count > 0,
                ["Attendees"] = new JsonObject
                {
                    ["EmployeeCount"] = e["Attendees"].AsArray().Count(a => (int)a["TypeId"] == 316),
                    ["CustomerCount"] = e["Attendees"].AsArray().Count(a => (int)a["TypeId"] != 316)
                }
            }).ToArray();
            return new JsonObject
            {
                ["Id"] = (int)r["Id"],
                ["Code"] = Code(r),
                ["Company"] = new JsonObject { ["Id"] = (int)company["Id"], ["Name"] = (string)company["Abbreviation"] },
                ["Employee"] = new JsonObject { ["Id"] = (int)r["EmployeeId"] },
                ["Name"] = (string)r["Name"],
                ["Reason"] = new JsonObject { ["Id"] = (int)reason["Id"], ["Name"] = (string)reason["Name"] },
                ["Currency"] = CurrencyNode(store, (int)r["CurrencyId"]),
                ["StartDate"] = (string)r["StartDate"],
                ["EndDate"] = (string)r["EndDate"],
                ["Advances"] = (double?)r["Advances"] ?? 0,
                ["Expenses"] = expenses.Length == 0 ? null : new JsonArray(expenses),
                ["CreationDate"] = (string)r["CreationDate"],
                ["Creator"] = ShowUser(creator),
                ["ModificationDate"] = (string)r["ModificationDate"],
                ["Modifer"] = ShowUser(modifier),
                ["Remarks"] = (string)r["Remarks"] ?? "",
                ["Status"] = new JsonObject { ["Id"] = (int)status["Id"], ["Name"] = (string)status["Name"], ["Color"] = (string)status["HtmlColor"] }
            };
        }

        static JsonObject ShowUser(JsonObject user) => user == null ? null : new JsonObject
        {
            ["Id"] = (int)user["Id"],
            ["FullName"] = (string)user["FirstName"] + " " + (string)user["LastName"],
            ["Email"] = (string)user["Email"]
        };

        // A currency inside an expense or a report goes by its code (Name holds the code, as the
        // app reads it for flags and rates).
        static JsonObject CurrencyNode(Store store, int id)
        {
            var currency = Currency(store, id);
            return new JsonObject { ["Id"] = id, ["Name"] = (string)currency["Code"], ["Code"] = (string)currency["Code"], ["Symbol"] = (string)currency["Symbol"] };
        }

        static JsonObject CategoryNode(Store store, int typeId)
        {
            var category = Value(store, 88, CategoryOf(store, typeId));
            return new JsonObject { ["Id"] = (int)category["Id"], ["Name"] = (string)category["Name"], ["Name_I18N"] = Store.Copy(category["Name_I18N"]) };
        }

        // A status of workflow 5, as its transitions name it.
        static JsonObject ReportStatus(Store store, int id)
        {
            var status = store.All("workflows").Where(w => (int)w["Id"] == 5)
                .SelectMany(w => w["Transitions"].AsArray())
                .SelectMany(t => new[] { t["StatusStart"], t["StatusEnd"] })
                .FirstOrDefault(s => (int)s["Id"] == id);
            return (JsonObject)Store.Copy(status) ?? new JsonObject { ["Id"] = id, ["Name"] = "", ["HtmlColor"] = "" };
        }

        static string Code(JsonObject report) =>
            string.Format("ER{0}-{1:D4}", Date((string)report["CreationDate"]).Year, (int)report["Id"]);

        #endregion

        #region Checks and changes

        static IResult CheckExpense(Store store, JsonObject body)
        {
            if (string.IsNullOrWhiteSpace((string)body["Summary"]))
                return Store.Fail(400, "The summary is empty");
            if (((double?)body["Amount"] ?? 0) <= 0)
                return Store.Fail(400, "The amount must be greater than zero");
            if (((double?)body["Tip"] ?? 0) < 0)
                return Store.Fail(400, "The tip cannot be negative");
            if (!TryDate((string)body["Date"], out _))
                return Store.Fail(400, "Wrong date " + (string)body["Date"]);
            if (Value(store, 85, (int?)body["TypeId"] ?? 0) == null)
                return Store.Fail(400, "Unknown expense type " + body["TypeId"]);
            if (Currency(store, (int?)body["CurrencyId"] ?? 0) == null)
                return Store.Fail(400, "Unknown currency " + body["CurrencyId"]);
            if (Value(store, 84, (int?)body["PaymentMethodId"] ?? 0) == null)
                return Store.Fail(400, "Unknown payment method " + body["PaymentMethodId"]);
            var countryId = (int?)body["Location"]?["CountryId"];
            if (countryId > 0 && !store.All("countries").Any(c => (int)c["Id"] == countryId))
                return Store.Fail(400, "Unknown country " + countryId);
            return null;
        }

        static void SetExpenseFields(JsonObject expense, JsonObject body)
        {
            expense["Date"] = Date((string)body["Date"]).ToString("yyyy-MM-dd");
            expense["Time"] = (string)body["Time"];
            expense["TypeId"] = (int)body["TypeId"];
            expense["Summary"] = ((string)body["Summary"]).Trim();
            expense["Amount"] = (double)body["Amount"];
            expense["Tip"] = (double?)body["Tip"] ?? 0;
            expense["CurrencyId"] = (int)body["CurrencyId"];
            expense["PaymentMethodId"] = (int)body["PaymentMethodId"];
            expense["Remarks"] = (string)body["Remarks"] ?? "";
            // No location leaves the one the expense has (a new one gets an empty location); an
            // empty address clears it.
            var location = body["Location"] as JsonObject;
            if (location != null && !string.IsNullOrEmpty((string)location["Address"]))
                expense["Location"] = Store.Copy(location);
            else if (location != null || expense["Location"] == null)
                expense["Location"] = new JsonObject { ["Address"] = "", ["City"] = "", ["CountryId"] = null, ["Latitude"] = 0.0, ["Longitude"] = 0.0 };
        }

        // An expense of a report that is no longer open cannot change.
        static IResult LockedByReport(Store store, JsonObject expense)
        {
            var report = ReportOf(store, (int)expense["Id"]);
            if (report != null && !OpenReportStatuses.Contains((int)report["StatusId"]))
                return Store.Fail(409, "The expense belongs to the report " + Code(report) + ", which can no longer be changed");
            return null;
        }

        static IResult CheckReport(Store store, JsonObject report, JsonObject body)
        {
            if (string.IsNullOrWhiteSpace((string)body["Name"]))
                return Store.Fail(400, "The report has no name");
            if (!store.All("companies").Any(c => (int)c["Id"] == ((int?)body["CompanyId"] ?? 0)))
                return Store.Fail(400, "Unknown company " + body["CompanyId"]);
            if (Currency(store, (int?)body["CurrencyId"] ?? 0) == null)
                return Store.Fail(400, "Unknown currency " + body["CurrencyId"]);
            if (Value(store, 104, (int?)body["ReasonId"] ?? 0) == null)
                return Store.Fail(400, "Unknown reason " + body["ReasonId"]);
            if (!TryDate((string)body["StartDate"], out var start) || !TryDate((string)body["EndDate"], out var end) || end < start)
                return Store.Fail(400, "Wrong period " + body["StartDate"] + " - " + body["EndDate"]);
            foreach (var id in Ids(body["ExpenseIdList"]))
            {
                var expense = FindExpense(store, id);
                if (expense == null || (int)expense["EmployeeId"] != (int)report["EmployeeId"])
                    return Store.Fail(404, "Unknown expense " + id);
                var other = ReportOf(store, id);
                if (other != null && (int)other["Id"] != (int)report["Id"])
                    return Store.Fail(409, "The expense " + id + " already belongs to the report " + Code(other));
            }
            return null;
        }

        static void SetReportFields(JsonObject report, JsonObject body)
        {
            report["CompanyId"] = (int)body["CompanyId"];
            report["Name"] = ((string)body["Name"]).Trim();
            report["ReasonId"] = (int)body["ReasonId"];
            report["CurrencyId"] = (int)body["CurrencyId"];
            report["StartDate"] = Date((string)body["StartDate"]).ToString("yyyy-MM-dd");
            report["EndDate"] = Date((string)body["EndDate"]).ToString("yyyy-MM-dd");
            report["Advances"] = (double?)body["Advances"] ?? 0;
            report["Remarks"] = (string)body["Remarks"] ?? "";
            report["ExpenseIdList"] = new JsonArray(Ids(body["ExpenseIdList"]).Select(id => (JsonNode)id).ToArray());
        }

        #endregion

        #region Receipts (OCR)

        // The text chunks (tEXt) of a PNG picture, joined by line.
        static string PngText(byte[] png)
        {
            var lines = new List<string>();
            if (png.Length < 8 || png[0] != 0x89 || png[1] != (byte)'P' || png[2] != (byte)'N' || png[3] != (byte)'G')
                return "";
            for (var pos = 8; pos + 8 <= png.Length;)
            {
                var length = (png[pos] << 24) | (png[pos + 1] << 16) | (png[pos + 2] << 8) | png[pos + 3];
                var type = Encoding.ASCII.GetString(png, pos + 4, 4);
                if (length < 0 || pos + 12 + length > png.Length)
                    break;
                if (type == "tEXt")
                {
                    var chunk = Encoding.Latin1.GetString(png, pos + 8, length);
                    var zero = chunk.IndexOf('\0');
                    lines.Add(zero < 0 ? chunk : chunk.Substring(zero + 1));
                }
                pos += 12 + length;
            }
            return string.Join("\n", lines);
        }

        static JsonObject ReceiptFields(Store store, string text)
        {
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            var fields = new JsonObject { ["Vendor"] = lines.FirstOrDefault() ?? "" };
            var date = Regex.Match(text, @"\b(\d{1,2})[/.-](\d{1,2})[/.-](\d{4})\b");
            var isoDate = Regex.Match(text, @"\b(\d{4})-(\d{2})-(\d{2})\b");
            if (isoDate.Success)
                fields["Date"] = isoDate.Value;
            else if (date.Success)
                fields["Date"] = string.Format("{0}-{1:D2}-{2:D2}", date.Groups[3].Value, int.Parse(date.Groups[2].Value), int.Parse(date.Groups[1].Value));
            var time = Regex.Match(text, @"\b([01]?\d|2[0-3]):([0-5]\d)\b");
            if (time.Success)
                fields["Time"] = string.Format("{0:D2}:{1}", int.Parse(time.Groups[1].Value), time.Groups[2].Value);
            var total = lines.Where(l => Regex.IsMatch(l, @"\bTOTAL\b", RegexOptions.IgnoreCase))
                .Select(l => Regex.Match(l, @"(\d+(?:[.,]\d{1,2})?)\s*$|(\d+(?:[.,]\d{1,2})?)\s*\D{0,3}$")).FirstOrDefault(m => m.Success);
            if (total != null)
                fields["Amount"] = (total.Groups[1].Success ? total.Groups[1].Value : total.Groups[2].Value).Replace(',', '.');
            foreach (var currency in store.All("currencies"))
                if (Regex.IsMatch(text, @"\b" + Regex.Escape((string)currency["Code"]) + @"\b") || text.Contains((string)currency["Symbol"]) && (string)currency["Symbol"] != "$")
                {
                    fields["Currency"] = (string)currency["Code"];
                    break;
                }
            return fields;
        }

        #endregion

        #region The report's PDF

        // A one-page PDF, written by hand: the report's header, its expenses and the total.
        static byte[] ReportPdf(Store store, JsonObject report, string lang)
        {
            var shown = ShowReport(store, report);
            var symbol = (string)shown["Currency"]["Code"];
            var lines = new List<string>
            {
                "Expense report " + (string)shown["Code"] + " (" + lang + ")",
                (string)shown["Name"] + " - " + (string)shown["Company"]["Name"] + " - " + (string)shown["Reason"]["Name"],
                "Period: " + (string)shown["StartDate"] + " to " + (string)shown["EndDate"],
                ""
            };
            double total = 0;
            foreach (var e in shown["Expenses"]?.AsArray() ?? new JsonArray())
            {
                var amount = (double)e["Amount"] + (double)e["Tip"];
                total += amount;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}  {1}  {2}  {3:0.00} {4}", (string)e["Date"], (string)e["Type"]["Name"], (string)e["Summary"], amount, symbol));
            }
            lines.Add("");
            lines.Add(string.Format(CultureInfo.InvariantCulture, "Total: {0:0.00} {1}   Advances: {2:0.00} {1}", total, symbol, (double)shown["Advances"]));
            return Pdf.Build(lines);
        }

        #endregion

        #region Lookups in the store

        // Seed dates in days before today: DaysAgo (expenses), StartDaysAgo, EndDaysAgo and
        // CreatedDaysAgo (reports).
        static void ResolveSeedDates(Store store)
        {
            var today = DateTime.Today;
            string Day(JsonNode days) => today.AddDays(-(int)days).ToString("yyyy-MM-dd");
            foreach (var e in store.All("expenses").Where(e => e["DaysAgo"] != null))
            {
                e["Date"] = Day(e["DaysAgo"]);
                e["CreationDate"] = Day(e["DaysAgo"]) + " 18:00";
                e.Remove("DaysAgo");
            }
            foreach (var r in store.All("expenseReports").Where(r => r["CreatedDaysAgo"] != null))
            {
                r["StartDate"] = Day(r["StartDaysAgo"]);
                r["EndDate"] = Day(r["EndDaysAgo"]);
                r["CreationDate"] = Day(r["CreatedDaysAgo"]) + " 10:00";
                r.Remove("StartDaysAgo");
                r.Remove("EndDaysAgo");
                r.Remove("CreatedDaysAgo");
            }
        }

        static JsonObject FindExpense(Store store, int id) => store.All("expenses").FirstOrDefault(e => (int)e["Id"] == id);

        static JsonObject FindReport(Store store, int id) => store.All("expenseReports").FirstOrDefault(r => (int)r["Id"] == id);

        // The report that holds the expense, if any.
        static JsonObject ReportOf(Store store, int expenseId) =>
            store.All("expenseReports").FirstOrDefault(r => Ids(r["ExpenseIdList"]).Contains(expenseId));

        static (JsonObject expense, JsonObject attachment) Attachment(Store store, int id)
        {
            foreach (var expense in store.All("expenses"))
            {
                var attachment = expense["Attachments"].AsArray().FirstOrDefault(a => (int)a["Id"] == id);
                if (attachment != null)
                    return (expense, attachment.AsObject());
            }
            return (null, null);
        }

        static JsonObject Employee(Store store, int id) => store.All("employees").FirstOrDefault(e => (int)e["Id"] == id);

        static JsonObject Person(Store store, int type, int? id)
        {
            var collection = type == 316 ? "employees" : type == 317 ? "suppliers" : type == 318 ? "contacts" : null;
            return collection == null || id == null ? null : store.All(collection).FirstOrDefault(p => (int)p["Id"] == id);
        }

        static JsonObject Currency(Store store, int id) => store.All("currencies").FirstOrDefault(c => (int)c["Id"] == id);

        static JsonObject Value(Store store, int enumerated, int id) =>
            store.All("enumerated").Where(e => (int)e["IdEnumerated"] == enumerated)
                .SelectMany(e => e["Values"].AsArray()).Select(v => v.AsObject()).FirstOrDefault(v => (int)v["Id"] == id);

        static int CategoryOf(Store store, int typeId) =>
            (int?)store.All("expenseTypeCategories").FirstOrDefault(t => (int)t["TypeId"] == typeId)?["CategoryId"] ?? 1566;

        // The contacts of the plants asked for: their own plant, or a plant that serves their
        // customer (Plants).
        static IEnumerable<JsonObject> OfPlants(IEnumerable<JsonObject> contacts, string plants)
        {
            var wanted = HumanResourcesApi.List(plants);
            return contacts.Where(c => wanted.Count == 0 || wanted.Contains((string)c["Plant"])
                || (c["Plants"]?.AsArray().Any(p => wanted.Contains((string)p)) ?? false));
        }

        static List<int> Ids(JsonNode list) => list?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();

        // The kind of a file, from its first bytes.
        static string ContentType(byte[] file)
        {
            string Start(int count) => Encoding.Latin1.GetString(file, 0, Math.Min(count, file.Length));
            if (Start(4) == "%PDF")
                return "application/pdf";
            if (Start(4) == "\u0089PNG")
                return "image/png";
            if (Start(3) == "GIF")
                return "image/gif";
            if (Start(2) == "BM")
                return "image/bmp";
            return "image/jpeg";
        }

        static async Task<JsonObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        // The app sends dates as yyyy-MM-dd, dd-MM-yyyy, or with a time.
        static readonly string[] DateFormats = { "yyyy-MM-dd", "dd-MM-yyyy", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss" };

        static bool TryDate(string text, out DateTime date)
        {
            var ok = DateTime.TryParseExact(text?.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            date = date.Date;
            return ok;
        }

        static DateTime Date(string text) => TryDate(text, out var date) ? date : throw new BadHttpRequestException("Wrong date " + text);

        #endregion
    }
}

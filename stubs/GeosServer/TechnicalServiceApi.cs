// Stand-in for the ERP backend: TechnicalService/ (service jobs of the work orders: status
// transitions, work logs, spare parts, comments, attachments; technical assistance reports:
// list, create, edit, export, sign, send, validate; modules found by serial number) and
// Quality/ (a module's quality documents and its drawing).
// A job is kept in the shape the app reads when it opens one (Models/TSM/Orders/TS_FindService)
// in the seed's "tsServices" collection; the services list shows the same jobs flattened. A report
// is kept with the ids of its requester, contact, order and jobs ("tsReports") and shown with them
// looked up. Files that come without contents in the seed (a job's document, a quality document)
// and the report's PDF are built from the stored data; the mails the backend would send go to the
// "mails" collection.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GeosServer
{
    public static class TechnicalServiceApi
    {
        // Workflow 14 (jobs) and 13 (reports), in the seed's "workflows".
        const int JobsWorkflow = 14;
        const int ReportsWorkflow = 13;
        const int JobDone = 75;
        const int ReportDraft = 80;
        const int ReportCompleted = 77;
        const int ReportValidated = 81;
        // The error the app shows as "unable to validate".
        const int CannotValidate = 540;

        public static void Map(RouteGroupBuilder api, Store store)
        {
            #region Jobs
            // Jobs of the sites (plants) whose work order is due within the period.
            api.MapGet("/TechnicalService/Orders/Services", (string fromDate, string toDate, string plants) =>
            {
                var from = HumanResourcesApi.Date(fromDate);
                var to = HumanResourcesApi.Date(toDate);
                var sites = HumanResourcesApi.List(plants);
                lock (store.Lock)
                {
                    var list = store.All("tsServices")
                        .Where(s => sites.Contains((string)s["TeltarexSite"]))
                        .Where(s =>
                        {
                            var due = HumanResourcesApi.Date((string)s["WorkOrder"]["DeliveryDate"]);
                            return due >= from && due <= to;
                        })
                        .Select(s => (JsonNode)Flat(s));
                    return Store.Ok("Services", new JsonArray(list.ToArray()));
                }
            });

            api.MapGet("/TechnicalService/Orders/Services/Find", (string code, string plant) =>
            {
                lock (store.Lock)
                {
                    var job = Job(store, plant, code);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + code + " in " + plant);
                    return Store.Ok("Services", new JsonArray(Shown(job)));
                }
            });

            // A transition of workflow 14 from the job's status; it goes to the job's change log.
            api.MapPut("/TechnicalService/Orders/Services/Transition", async (int idPartnumber, int idTransition, string plantOwner, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var job = store.All("tsServices").FirstOrDefault(s => (int)s["Id"] == idPartnumber && (string)s["TeltarexSite"] == plantOwner);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + idPartnumber + " in " + plantOwner);
                    var transition = Transitions(store, JobsWorkflow).FirstOrDefault(t => (int)t["Id"] == idTransition);
                    if (transition == null)
                        return Store.Fail(404, "Unknown transition " + idTransition);
                    if ((int)transition["StatusStart"]["Id"] != (int)job["Status"]["Id"])
                        return Store.Fail(409, "The transition " + transition["Name"] + " does not start from the status " + job["Status"]["Name"]);
                    if ((bool?)transition["IsCommentRequired"] == true && string.IsNullOrWhiteSpace((string)body?["Remarks"]))
                        return Store.Fail(400, "The transition " + transition["Name"] + " needs remarks");
                    var userId = Int(body?["CreatorId"]);
                    if (Creator(store, userId) == null)
                        return Store.Fail(404, "Unknown user " + userId);
                    var end = transition["StatusEnd"];
                    var text = "Status changed from " + job["Status"]["Name"] + " to " + end["Name"];
                    if (!string.IsNullOrWhiteSpace((string)body?["Remarks"]))
                        text += ": " + body["Remarks"];
                    job["Status"] = new JsonObject { ["Id"] = (int)end["Id"], ["Name"] = (string)end["Name"] };
                    if ((int)end["Id"] == JobDone)
                        job["EndDate"] = Now();
                    job["Changelog"].AsArray().Add(Entry(store, "Changelog", userId, Now(), text));
                    return Store.Ok();
                }
            });
            #endregion

            #region Work logs
            api.MapPost("/TechnicalService/Orders/Services/Times", async (string plant, string partNumber, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var job = Job(store, plant, partNumber);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + partNumber + " in " + plant);
                    var userId = Int(body?["user_id"]);
                    var creator = Creator(store, userId);
                    if (creator == null)
                        return Store.Fail(404, "Unknown user " + userId);
                    if (!TryTime((string)body["start_time"], out var start) || !TryTime((string)body["end_time"], out var end))
                        return Store.Fail(400, "The times must read yyyy-MM-dd HH:mm:ss");
                    if (end <= start)
                        return Store.Fail(400, "The work must end after it starts");
                    var logs = job["WorkLogs"].AsArray();
                    var id = AllOf(store, "WorkLogs").Select(l => (int)l["Id"]).DefaultIfEmpty(0).Max() + 1;
                    logs.Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["StartTime"] = Time(start),
                        ["EndTime"] = Time(end),
                        ["Creator"] = creator
                    });
                    return Store.Ok("Times", new JsonObject { ["Id"] = id });
                }
            });

            api.MapDelete("/TechnicalService/Orders/Services/Times", (string plant, int idWorkingTime) =>
                Remove(store, plant, "WorkLogs", idWorkingTime, "work log"));
            #endregion

            #region Spare parts
            api.MapPost("/TechnicalService/Orders/Services/Parts", async (string plant, string partNumber, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var job = Job(store, plant, partNumber);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + partNumber + " in " + plant);
                    var quantity = Int(body?["quantity"]);
                    if (quantity < 1)
                        return Store.Fail(400, "The quantity must be at least 1");
                    var article = Article(store, Int(body?["article_id"]));
                    if (article == null)
                        return Store.Fail(404, "Unknown article " + body?["article_id"]);
                    var id = AllOf(store, "Parts").Select(p => (int)p["Id"]).DefaultIfEmpty(0).Max() + 1;
                    var part = new JsonObject { ["Id"] = id };
                    SetArticle(part, article);
                    part["Quantity"] = quantity;
                    job["Parts"].AsArray().Add(part);
                    return Store.Ok();
                }
            });

            api.MapPut("/TechnicalService/Orders/Services/Parts", async (string plant, int idComponent, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var part = Find(store, plant, "Parts", idComponent);
                    if (part == null)
                        return Store.Fail(404, "There is no spare part " + idComponent + " in " + plant);
                    var quantity = Int(body?["quantity"]);
                    if (quantity < 1)
                        return Store.Fail(400, "The quantity must be at least 1");
                    var articleId = Int(body?["article_id"]);
                    if (articleId != 0 && articleId != (int)part["ArticleId"])
                    {
                        var article = Article(store, articleId);
                        if (article == null)
                            return Store.Fail(404, "Unknown article " + articleId);
                        SetArticle(part, article);
                    }
                    part["Quantity"] = quantity;
                    return Store.Ok();
                }
            });

            api.MapDelete("/TechnicalService/Orders/Services/Parts", (int idComponent, string plant) =>
                Remove(store, plant, "Parts", idComponent, "spare part"));
            #endregion

            #region Comments
            api.MapPost("/TechnicalService/Orders/Services/Comments", async (string plant, string partNumber, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var job = Job(store, plant, partNumber);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + partNumber + " in " + plant);
                    var text = ((string)body?["comment"])?.Trim();
                    if (string.IsNullOrEmpty(text))
                        return Store.Fail(400, "The comment is empty");
                    var userId = Int(body["user_id"]);
                    if (Creator(store, userId) == null)
                        return Store.Fail(404, "Unknown user " + userId);
                    var time = TryTime((string)body["datetime"], out var at) ? Time(at) : Now();
                    var comment = Entry(store, "UserComments", userId, time, text);
                    job["UserComments"].AsArray().Add(comment);
                    return Store.Ok("Comment", new JsonObject { ["ID"] = (int)comment["Id"] });
                }
            });

            // Only the author changes a comment.
            api.MapPut("/TechnicalService/Orders/Services/Comments", async (string plant, int idComment, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var comment = Find(store, plant, "UserComments", idComment);
                    if (comment == null)
                        return Store.Fail(404, "There is no comment " + idComment + " in " + plant);
                    var text = ((string)body?["Comment"])?.Trim();
                    if (string.IsNullOrEmpty(text))
                        return Store.Fail(400, "The comment is empty");
                    if (Int(body["ModifierId"]) != (int)comment["Creator"]["Id"])
                        return Store.Fail(403, "Only the author may change a comment");
                    comment["Contents"] = text;
                    return Store.Ok();
                }
            });

            api.MapDelete("/TechnicalService/Orders/Services/Comments", (string plant, int idComment) =>
                Remove(store, plant, "UserComments", idComment, "comment"));
            #endregion

            #region Attachments
            // A file of a job, kept as sent; a file of the same name is replaced.
            api.MapPost("/TechnicalService/Orders/Attachment", async (string partNumber, string plantOwner, HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Store.Fail(400, "A multipart form is expected");
                var form = await request.ReadFormAsync();
                var file = form.Files.GetFile("File");
                if (file == null || file.Length == 0)
                    return Store.Fail(400, "No file sent");
                using var data = new MemoryStream();
                await file.CopyToAsync(data);
                lock (store.Lock)
                {
                    var job = Job(store, plantOwner, partNumber);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + partNumber + " in " + plantOwner);
                    var name = Path.GetFileName(file.FileName);
                    var attachments = job["Item"]["Attachments"].AsArray();
                    var old = attachments.FirstOrDefault(a => (string)a["FileName"] == name);
                    if (old != null)
                        attachments.Remove(old);
                    var id = AllOf(store, "Attachments").Select(a => (int)a["Id"]).DefaultIfEmpty(0).Max() + 1;
                    attachments.Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["FileName"] = name,
                        ["Type"] = new JsonObject { ["Id"] = 0, ["Name"] = IsDocument(name) ? "Document" : "Picture" },
                        ["ContentType"] = string.IsNullOrEmpty(file.ContentType) ? ContentType(name) : file.ContentType,
                        ["Contents"] = Convert.ToBase64String(data.ToArray()),
                        ["ModifierId"] = (string)form["ModifierId"],
                        ["ModificationDate"] = (string)form["ModificationDate"]
                    });
                    return Store.Ok();
                }
            });

            api.MapDelete("/TechnicalService/Orders/Attachment", (string partNumber, string fileName, string plantOwner) =>
            {
                lock (store.Lock)
                {
                    var job = Job(store, plantOwner, partNumber);
                    if (job == null)
                        return Store.Fail(404, "There is no service " + partNumber + " in " + plantOwner);
                    var attachments = job["Item"]["Attachments"].AsArray();
                    var found = attachments.FirstOrDefault(a => (string)a["FileName"] == fileName);
                    if (found == null)
                        return Store.Fail(404, "There is no file " + fileName + " in " + partNumber);
                    attachments.Remove(found);
                    return Store.Ok();
                }
            });

            // A file of one of the jobs of a work order.
            api.MapGet("/TechnicalService/Orders/Attachment/Download", (int idOT, string fileName, string plantOwner) =>
            {
                lock (store.Lock)
                {
                    var file = store.All("tsServices")
                        .Where(s => (int)s["WorkOrder"]["Id"] == idOT && (string)s["TeltarexSite"] == plantOwner)
                        .SelectMany(s => s["Item"]["Attachments"].AsArray().Select(a => a.AsObject()))
                        .FirstOrDefault(a => (string)a["FileName"] == fileName);
                    if (file == null)
                        return Store.Fail(404, "There is no file " + fileName, 404);
                    return FileOf(file, fileName);
                }
            });
            #endregion

            #region Reports
            api.MapGet("/TechnicalService/Orders/Reports", (string fromDate, string toDate, string plants) =>
            {
                var from = HumanResourcesApi.Date(fromDate);
                var to = HumanResourcesApi.Date(toDate);
                var sites = HumanResourcesApi.List(plants);
                lock (store.Lock)
                {
                    var list = store.All("tsReports")
                        .Where(r => sites.Contains((string)r["TeltarexSite"]))
                        .Where(r =>
                        {
                            var created = HumanResourcesApi.Date((string)r["CreationDate"]);
                            return created >= from && created <= to;
                        })
                        .Select(r => (JsonNode)ShowReport(store, r));
                    return Store.Ok("TechnicalAssistanceReports", new JsonArray(list.ToArray()));
                }
            });

            // A report of an order's finished jobs at the site that have work logs and are in no
            // other report.
            api.MapPost("/TechnicalService/Orders/Reports", async (string plant, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var orderId = Int(body?["IdOrder"]);
                    var reported = store.All("tsReports").SelectMany(r => r["Partnumbers"].AsArray().Select(p => (string)p)).ToHashSet();
                    var jobs = store.All("tsServices")
                        .Where(s => (string)s["TeltarexSite"] == plant && (int)s["WorkOrder"]["Offer"]["Id"] == orderId)
                        .Where(s => (int)s["Status"]["Id"] == JobDone && s["WorkLogs"].AsArray().Count > 0 && !reported.Contains((string)s["Code"]))
                        .Select(s => (string)s["Code"]).ToList();
                    if (jobs.Count == 0)
                        return Store.Fail(404, "The order has no finished services with work logs to report");
                    var requester = Int(body["RequesterId"]);
                    if (Contact(store, requester) == null)
                        return Store.Fail(404, "Unknown requester " + requester);
                    var contact = (int?)body["ContactId"];
                    if (contact != null && Contact(store, contact.Value) == null)
                        return Store.Fail(404, "Unknown contact " + contact);
                    if (Creator(store, Int(body["CreatorId"])) == null)
                        return Store.Fail(404, "Unknown user " + body["CreatorId"]);
                    var id = store.NextId("tsReports");
                    var year = DateTime.Today.ToString("yy");
                    var number = store.All("tsReports").Where(r => ((string)r["Code"]).StartsWith("TAR" + year + "-"))
                        .Select(r => int.Parse(((string)r["Code"]).Substring(6))).DefaultIfEmpty(0).Max() + 1;
                    store["tsReports"].Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["Code"] = "TAR" + year + "-" + number.ToString("0000"),
                        ["Name"] = (string)body["Name"],
                        ["StartDate"] = (string)body["StartDate"],
                        ["EndDate"] = (string)body["EndDate"],
                        ["RequesterId"] = requester,
                        ["ContactId"] = contact,
                        ["OrderId"] = orderId,
                        ["Partnumbers"] = new JsonArray(jobs.Select(j => (JsonNode)j).ToArray()),
                        ["CreationDate"] = TryTime((string)body["CreationDate"], out var created) ? Time(created) : Now(),
                        ["CreatorId"] = Int(body["CreatorId"]),
                        ["ModificationDate"] = "",
                        ["ModifierId"] = 0,
                        ["Remarks"] = (string)body["Remarks"] ?? "",
                        ["StatusId"] = ReportDraft,
                        ["TeltarexSite"] = plant,
                        ["ExportLang"] = null,
                        ["Signatures"] = new JsonObject()
                    });
                    return Store.Ok();
                }
            });

            api.MapPut("/TechnicalService/Orders/Reports", async (string plant, int idTechnicalAssistanceReport, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var report = Report(store, plant, idTechnicalAssistanceReport);
                    if (report == null)
                        return Store.Fail(404, "There is no report " + idTechnicalAssistanceReport + " in " + plant);
                    var requester = Int(body?["RequesterId"]);
                    if (Contact(store, requester) == null)
                        return Store.Fail(404, "Unknown requester " + requester);
                    var contact = (int?)body["ContactId"];
                    if (contact != null && Contact(store, contact.Value) == null)
                        return Store.Fail(404, "Unknown contact " + contact);
                    report["Name"] = (string)body["Name"];
                    report["StartDate"] = (string)body["StartDate"];
                    report["EndDate"] = (string)body["EndDate"];
                    report["Remarks"] = (string)body["Remarks"] ?? "";
                    report["RequesterId"] = requester;
                    report["ContactId"] = contact;
                    report["ModificationDate"] = (string)body["ModificationDate"];
                    report["ModifierId"] = Int(body["ModifierId"]);
                    return Store.Ok();
                }
            });

            // The report's PDF in a language; it is built again from the report at each download.
            api.MapGet("/TechnicalService/Orders/Reports/Export", (string plantOwner, int idTechnicalAssistanceReport, string lang) =>
            {
                lock (store.Lock)
                {
                    var report = Report(store, plantOwner, idTechnicalAssistanceReport);
                    if (report == null)
                        return Store.Fail(404, "There is no report " + idTechnicalAssistanceReport + " in " + plantOwner);
                    if (!store.All("languages").Any(l => (string)l["ISO2"] == lang))
                        return Store.Fail(400, "Unknown language " + lang);
                    report["ExportLang"] = lang;
                    return Store.Ok();
                }
            });

            // Not exported yet: 400 with error 500, which the app tells as "the PDF does not exist".
            api.MapGet("/TechnicalService/Orders/Reports/Download", (int idTechnicalAssistanceReport, string plantOwner) =>
            {
                lock (store.Lock)
                {
                    var report = Report(store, plantOwner, idTechnicalAssistanceReport);
                    if (report == null)
                        return Store.Fail(404, "There is no report " + idTechnicalAssistanceReport, 404);
                    if (string.IsNullOrEmpty((string)report["ExportLang"]))
                        return Store.Fail(500, "The PDF of " + report["Code"] + " does not exist", 400);
                    return Results.File(ReportPdf(store, report), "application/pdf", report["Code"] + ".pdf");
                }
            });

            api.MapPut("/TechnicalService/Orders/Reports/Sign", async (string plantOwner, int idTechnicalAssistanceReport, string signatory, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var report = Report(store, plantOwner, idTechnicalAssistanceReport);
                    if (report == null)
                        return Store.Fail(404, "There is no report " + idTechnicalAssistanceReport + " in " + plantOwner);
                    if (signatory != "Employee" && signatory != "Customer")
                        return Store.Fail(400, "The signatory is Employee or Customer");
                    var signature = (string)body?["Signature"];
                    if (string.IsNullOrEmpty(signature) || !IsBase64(signature))
                        return Store.Fail(400, "The signature is missing");
                    report["Signatures"][signatory] = new JsonObject
                    {
                        ["FullName"] = (string)body["FullName"] ?? "",
                        ["DateTime"] = string.IsNullOrEmpty((string)body["DateTime"]) ? Now() : (string)body["DateTime"],
                        ["Signature"] = signature
                    };
                    return Store.Ok();
                }
            });

            // An exported report signed by both is sent to the recipients and is then completed.
            api.MapPost("/TechnicalService/Orders/Reports/Send", async (string plantOwner, int idTechnicalAssistanceReport, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var report = Report(store, plantOwner, idTechnicalAssistanceReport);
                    if (report == null)
                        return Store.Fail(404, "There is no report " + idTechnicalAssistanceReport + " in " + plantOwner);
                    if (string.IsNullOrEmpty((string)report["ExportLang"]))
                        return Store.Fail(409, "The report has not been exported");
                    if (report["Signatures"]["Employee"] == null || report["Signatures"]["Customer"] == null)
                        return Store.Fail(409, "The report needs both signatures");
                    var to = HumanResourcesApi.List((string)body?["TO"]);
                    if (to.Count == 0)
                        return Store.Fail(400, "There is no recipient");
                    var mail = new JsonObject
                    {
                        ["Id"] = store.NextId("mails"),
                        ["To"] = new JsonArray(to.Select(t => (JsonNode)t).ToArray()),
                        ["Cc"] = (string)body["CC"],
                        ["Source"] = (string)body["Source"],
                        ["Subject"] = (string)body["Subject"],
                        ["IsHtml"] = (string)body["IsHtmlBody"] == "true",
                        ["Body"] = (string)body["Body"],
                        ["Attachment"] = report["Code"] + ".pdf",
                        ["Date"] = Now()
                    };
                    // Nothing is delivered here: the backend's mail is only kept in "mails" and
                    // its subject and recipients are written to the error output.
                    store["mails"].Add(mail);
                    if ((int)report["StatusId"] == ReportDraft)
                        report["StatusId"] = ReportCompleted;
                    Console.Error.WriteLine("[mail] " + mail["Subject"] + " to " + string.Join(", ", to));
                    return Store.Ok();
                }
            });

            // The validator closes the finished jobs; a report whose jobs are all validated is
            // validated too.
            api.MapPost("/TechnicalService/Orders/Validate", async (string plant, string partNumber, HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    var user = CommonApi.FindUser(store, (string)body?["validator"]);
                    if (user == null)
                        return Store.Fail(404, "Unknown validator " + body?["validator"]);
                    var codes = HumanResourcesApi.List(partNumber);
                    if (codes.Count == 0)
                        return Store.Fail(400, "No service to validate");
                    var jobs = codes.Select(c => Job(store, plant, c)).ToList();
                    if (jobs.Any(j => j == null))
                        return Store.Fail(404, "Unknown service in " + partNumber);
                    if (jobs.Any(j => (int)j["Status"]["Id"] != JobDone || j["Validator"] != null))
                        return Store.Fail(CannotValidate, "Only finished services not validated yet can be validated");
                    var validator = Creator(store, (int)user["Id"]);
                    validator.Remove("Email");
                    foreach (var job in jobs)
                    {
                        job["Validator"] = Store.Copy(validator);
                        foreach (var comment in body["comments"]?.AsArray() ?? new JsonArray())
                            job["UserComments"].AsArray().Add(Entry(store, "UserComments", (int)user["Id"], Now(), (string)comment["body"]));
                    }
                    foreach (var report in store.All("tsReports").Where(r => (string)r["TeltarexSite"] == plant))
                    {
                        var its = report["Partnumbers"].AsArray().Select(p => Job(store, plant, (string)p)).ToList();
                        if (its.Count > 0 && its.All(j => j?["Validator"] != null))
                            report["StatusId"] = ReportValidated;
                    }
                    return Store.Ok();
                }
            });
            #endregion

            #region Modules and quality
            api.MapGet("/TechnicalService/Modules/Find", (string plant, string serialNumber) =>
            {
                lock (store.Lock)
                {
                    var found = store.All("tsModules")
                        .Where(m => (string)m["TeltarexSite"] == plant && string.Equals((string)m["SerialNumber"], serialNumber?.Trim(), StringComparison.OrdinalIgnoreCase));
                    return Store.Ok("Modules", Store.Array(found));
                }
            });

            // Error 715: no documents (the app then shows its list of documents not yet available).
            api.MapGet("/Quality/Documents/List", (string year, string order, string serialNumber) =>
            {
                lock (store.Lock)
                {
                    var docs = store.All("qualityDocuments")
                        .Where(d => (string)d["Year"] == year && (string)d["Order"] == order && (string)d["SerialNumber"] == serialNumber)
                        .Select(d => (JsonNode)new JsonObject
                        {
                            ["Type"] = (string)d["Type"],
                            ["FileName"] = (string)d["FileName"],
                            ["FilePath"] = (string)d["FilePath"],
                            ["Size"] = Size(FileBytes(d, (string)d["FileName"]).Length)
                        }).ToArray();
                    if (docs.Length == 0)
                        return Store.Fail(715, "There are no quality documents for " + serialNumber);
                    return Store.Ok("Documents", new JsonArray(docs));
                }
            });

            api.MapGet("/Quality/Documents/File", (string filePath) =>
            {
                lock (store.Lock)
                {
                    var doc = store.All("qualityDocuments").FirstOrDefault(d => (string)d["FilePath"] == filePath);
                    if (doc == null)
                        return Store.Fail(404, "There is no document " + filePath, 404);
                    return FileOf(doc, (string)doc["FileName"]);
                }
            });

            // The drawing of a module in a revision, as a PDF listing its parts and components.
            api.MapGet("/Quality/Drawings/Drawing", (int? idDrawing, int? revision) =>
            {
                lock (store.Lock)
                {
                    var module = store.All("tsModules").FirstOrDefault(m => m["Drawing"] != null
                        && (int)m["Drawing"]["Id"] == idDrawing && (string)m["Drawing"]["Revision"]["Number"] == revision?.ToString());
                    if (module == null)
                        return Store.Fail(404, "There is no drawing " + idDrawing + " revision " + revision);
                    var drawing = module["Drawing"];
                    var lines = new List<string>
                    {
                        "Drawing " + idDrawing + " revision " + revision + " (" + drawing["Revision"]["CreationDate"] + ")",
                        "Module " + module["SerialNumber"] + " - " + module["Template"]["NameI18N"]["en"],
                        "",
                        "Parts"
                    };
                    foreach (var part in drawing["Parts"]?.AsArray() ?? new JsonArray())
                        lines.Add("  " + part["Reference"] + " x" + part["Quantity"] + "  " + part["Category"]["Name"]);
                    lines.Add("");
                    lines.Add("Components");
                    foreach (var c in drawing["Components"]?.AsArray() ?? new JsonArray())
                        lines.Add("  " + c["ComponentCode"] + " " + c["Name"] + "  " + c["Size"]["Length"] + " x " + c["Size"]["Width"] + " x " + c["Size"]["Height"] + "  " + c["Material"]?["Name"]);
                    return Results.File(Pdf.Build(lines), "application/pdf", "Drawing " + idDrawing + ".pdf");
                }
            });
            #endregion
        }

        #region Jobs as the app reads them

        // A job as the services list shows it (Models/TSM/Orders/Service).
        static JsonObject Flat(JsonObject job)
        {
            var item = job["Item"];
            var order = job["WorkOrder"];
            var offer = order["Offer"];
            var customer = offer["Customer"];
            return new JsonObject
            {
                ["Code"] = (string)job["Code"],
                ["Reference"] = (string)item["Reference"],
                ["Title"] = (string)item["Description"],
                ["TitleI18N"] = Store.Copy(item["DescriptionI18N"]),
                ["Observations"] = (string)item["Comments"],
                ["ItemStatus"] = (string)item["Status"],
                ["Attachments"] = string.Join(";", item["Attachments"].AsArray().Select(a => (string)a["FileName"])),
                ["WorkOrder"] = (string)order["Code"],
                ["Offer"] = (string)offer["Code"],
                ["OfferId"] = (int)offer["Id"],
                ["OfferStatus"] = (string)offer["Status"],
                ["Project"] = (string)offer["Project"],
                ["Description"] = (string)offer["Description"],
                ["Group"] = (string)customer["Group"],
                ["Plant"] = (string)customer["Plant"],
                ["Country"] = (string)customer["Country"],
                ["CountryIso2Code"] = (string)offer["CountryIso2Code"],
                ["Region"] = (string)customer["Region"],
                ["BusinessUnit"] = (string)offer["BusinessUnit"],
                ["OfferAssignee"] = (string)offer["Assignee"]?["FullName"],
                ["PO"] = new JsonArray(),
                ["DeliveryDate"] = (string)order["DeliveryDate"],
                ["OpenDate"] = (string)job["OpenDate"],
                ["EndDate"] = (string)job["EndDate"],
                ["Quantity"] = (string)item["Quantity"],
                ["UnitPrice"] = (double)item["Price"]["Amount"],
                ["Currency"] = (string)item["Price"]["Currency"],
                ["Validator"] = (string)job["Validator"]?["FullName"],
                ["ServiceStatus"] = Store.Copy(job["Status"]),
                ["TeltarexSite"] = (string)job["TeltarexSite"],
                ["IsWorklogsRegistered"] = job["WorkLogs"].AsArray().Count > 0
            };
        }

        // A job as the app opens it: the stored one without the files' contents.
        static JsonObject Shown(JsonObject job)
        {
            var copy = (JsonObject)Store.Copy(job);
            foreach (var a in copy["Item"]["Attachments"].AsArray())
                foreach (var hidden in new[] { "Contents", "ContentType", "Text", "ModifierId", "ModificationDate" })
                    a.AsObject().Remove(hidden);
            return copy;
        }

        static JsonObject Job(Store store, string site, string code) =>
            store.All("tsServices").FirstOrDefault(s => (string)s["Code"] == code && (string)s["TeltarexSite"] == site);

        // The entries of one list of every job (WorkLogs, Parts, UserComments, Changelog ...).
        static IEnumerable<JsonObject> AllOf(Store store, string list) =>
            store.All("tsServices").SelectMany(s => (list == "Attachments" ? s["Item"][list] : s[list]).AsArray().Select(e => e.AsObject()));

        static JsonObject Find(Store store, string site, string list, int id) =>
            store.All("tsServices").Where(s => (string)s["TeltarexSite"] == site)
                .SelectMany(s => s[list].AsArray().Select(e => e.AsObject()))
                .FirstOrDefault(e => (int)e["Id"] == id);

        static IResult Remove(Store store, string site, string list, int id, string what)
        {
            lock (store.Lock)
            {
                foreach (var job in store.All("tsServices").Where(s => (string)s["TeltarexSite"] == site))
                {
                    var entries = job[list].AsArray();
                    var found = entries.FirstOrDefault(e => (int)e["Id"] == id);
                    if (found != null)
                    {
                        entries.Remove(found);
                        return Store.Ok();
                    }
                }
                return Store.Fail(404, "There is no " + what + " " + id + " in " + site);
            }
        }

        // A comment or change-log line by a user (ids are given per list).
        static JsonObject Entry(Store store, string list, int userId, string time, string text)
        {
            var id = AllOf(store, list).Select(e => (int)e["Id"]).DefaultIfEmpty(0).Max() + 1;
            return new JsonObject
            {
                ["Id"] = id,
                ["CreationTime"] = time,
                ["Contents"] = text,
                ["Creator"] = Creator(store, userId)
            };
        }

        // A user as the jobs name their people: id, name, employee and e-mail.
        static JsonObject Creator(Store store, int userId)
        {
            var user = store.All("users").FirstOrDefault(u => (int)u["Id"] == userId);
            if (user == null)
                return null;
            var employee = user["LinkedEmployee"];
            var name = (string)employee?["DisplayName"] ?? user["FirstName"] + " " + user["LastName"];
            return new JsonObject
            {
                ["Id"] = userId,
                ["FullName"] = name,
                ["LinkedEmployee"] = new JsonObject { ["Id"] = (int?)employee?["Id"] ?? 0, ["FullName"] = name, ["Code"] = (string)employee?["Code"] },
                ["Email"] = (string)user["Email"]
            };
        }

        static JsonObject Article(Store store, int id) =>
            store.All("articles").FirstOrDefault(a => (int)a["Id"] == id);

        static void SetArticle(JsonObject part, JsonObject article)
        {
            part["Reference"] = (string)article["Reference"];
            part["ArticleId"] = (int)article["Id"];
            part["Description"] = (string)article["Name"];
            part["DescriptionI18N"] = Store.Copy(article["NameI18N"]);
            part["Image"] = Store.Copy(article["Images"]?.AsArray().FirstOrDefault(i => (int?)i["Position"] == 1))
                ?? new JsonObject { ["Id"] = 0, ["Name"] = article["Reference"] + ".jpg", ["Position"] = 1 };
        }

        static IEnumerable<JsonObject> Transitions(Store store, int workflow) =>
            store.All("workflows").Where(w => (int)w["Id"] == workflow).SelectMany(w => w["Transitions"].AsArray().Select(t => t.AsObject()));
        #endregion

        #region Reports as the app reads them

        static JsonObject Report(Store store, string site, int id) =>
            store.All("tsReports").FirstOrDefault(r => (int)r["Id"] == id && (string)r["TeltarexSite"] == site);

        static JsonObject Contact(Store store, int id) =>
            store.All("contacts").FirstOrDefault(c => (int)c["Id"] == id);

        // A report (Models/TSM/Reports/TechnicalAssistanceReport) with its people, order and jobs.
        static JsonObject ShowReport(Store store, JsonObject report)
        {
            var site = (string)report["TeltarexSite"];
            var jobs = report["Partnumbers"].AsArray().Select(p => Job(store, site, (string)p)).Where(j => j != null).ToList();
            var offer = jobs.Select(j => j["WorkOrder"]["Offer"]).FirstOrDefault();
            var customer = offer?["Customer"];
            var country = store.All("countries").FirstOrDefault(c => (string)c["Name"] == (string)customer?["Country"]);
            var status = Transitions(store, ReportsWorkflow).SelectMany(t => new[] { t["StatusStart"], t["StatusEnd"] })
                .FirstOrDefault(s => (int)s["Id"] == (int)report["StatusId"]);
            var creator = Creator(store, (int)report["CreatorId"]);
            var items = new JsonArray();
            var number = 1;
            foreach (var job in jobs)
            {
                var item = job["Item"];
                items.Add(new JsonObject
                {
                    ["Number"] = (number++).ToString(),
                    ["Quantity"] = (string)item["Quantity"],
                    ["Partnumber"] = (string)job["Code"],
                    ["Article"] = new JsonObject
                    {
                        ["Id"] = (int)job["Id"],
                        ["Reference"] = (string)item["Reference"],
                        ["Description"] = (string)item["Description"],
                        ["DescriptionI18N"] = Store.Copy(item["DescriptionI18N"])
                    },
                    ["Parts"] = Store.Copy(job["Parts"]),
                    ["WorkLogs"] = Store.Copy(job["WorkLogs"]),
                    ["UserComments"] = Store.Copy(job["UserComments"])
                });
            }
            return new JsonObject
            {
                ["Id"] = (int)report["Id"],
                ["Code"] = (string)report["Code"],
                ["Name"] = (string)report["Name"],
                ["StartDate"] = (string)report["StartDate"],
                ["EndDate"] = (string)report["EndDate"],
                ["Requester"] = Store.Copy(Contact(store, (int?)report["RequesterId"] ?? 0)),
                ["Contact"] = Store.Copy(Contact(store, (int?)report["ContactId"] ?? 0)),
                ["Order"] = new JsonObject
                {
                    ["Id"] = (int)report["OrderId"],
                    ["Code"] = (string)offer?["Code"],
                    ["Customer"] = new JsonObject
                    {
                        ["Group"] = new JsonObject { ["Id"] = 0, ["Name"] = (string)customer?["Group"] },
                        ["Plant"] = new JsonObject { ["Id"] = 0, ["Name"] = (string)customer?["Plant"] },
                        ["Country"] = new JsonObject { ["Id"] = (int?)country?["Id"] ?? 0, ["Iso2"] = (string)offer?["CountryIso2Code"], ["Name"] = (string)customer?["Country"] },
                        ["Adress"] = null
                    }
                },
                ["Items"] = items,
                ["CreationDate"] = (string)report["CreationDate"],
                ["Creator"] = creator,
                ["ModificationDate"] = (string)report["ModificationDate"],
                ["Modifier"] = null,
                ["Remarks"] = (string)report["Remarks"],
                ["Status"] = new JsonObject { ["Id"] = (int)report["StatusId"], ["Name"] = (string)status?["Name"], ["Color"] = (string)status?["HtmlColor"] },
                ["TeltarexSite"] = site
            };
        }

        // The report's PDF in its export language: order, customer, jobs with their work and
        // parts, and who signed.
        static byte[] ReportPdf(Store store, JsonObject report)
        {
            var lang = (string)report["ExportLang"];
            var shown = ShowReport(store, report);
            string T(JsonNode i18n, string fallback) => (string)i18n?[lang] ?? (string)i18n?["en"] ?? fallback;
            var lines = new List<string>
            {
                "Technical assistance report " + shown["Code"],
                "Order " + shown["Order"]["Code"] + " - " + shown["Order"]["Customer"]["Group"]["Name"] + " " + shown["Order"]["Customer"]["Plant"]["Name"],
                "From " + shown["StartDate"] + " to " + shown["EndDate"],
                "Requester: " + Name(shown["Requester"]) + "   Contact: " + Name(shown["Contact"]),
                ""
            };
            foreach (var item in shown["Items"].AsArray())
            {
                lines.Add(item["Partnumber"] + "  " + T(item["Article"]["DescriptionI18N"], (string)item["Article"]["Description"]));
                foreach (var log in item["WorkLogs"].AsArray())
                    lines.Add("  " + log["Creator"]?["FullName"] + "  " + log["StartTime"] + " - " + log["EndTime"]);
                foreach (var part in item["Parts"].AsArray())
                    lines.Add("  " + part["Reference"] + " x" + part["Quantity"] + "  " + T(part["DescriptionI18N"], (string)part["Description"]));
            }
            lines.Add("");
            lines.Add("Remarks: " + shown["Remarks"]);
            var signatures = report["Signatures"];
            lines.Add("Signed by the technician: " + (signatures["Employee"] == null ? "-" : signatures["Employee"]["FullName"] + " " + signatures["Employee"]["DateTime"]));
            lines.Add("Signed by the customer: " + (signatures["Customer"] == null ? "-" : "yes " + signatures["Customer"]["DateTime"]));
            return Pdf.Build(lines);
        }

        static string Name(JsonNode contact) => contact == null ? "-" : contact["FirstName"] + " " + contact["LastName"];
        #endregion

        #region Helpers

        static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // A number sent as a number or as text ("user_id": "101").
        static int Int(JsonNode node)
        {
            if (node == null)
                return 0;
            if (node.GetValueKind() == JsonValueKind.String)
                return int.TryParse((string)node, out var n) ? n : 0;
            return node.GetValueKind() == JsonValueKind.Number ? (int)node : 0;
        }

        static bool TryTime(string text, out DateTime time) =>
            DateTime.TryParseExact(text, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);

        static string Time(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static string Now() => Time(DateTime.Now);

        static bool IsBase64(string text)
        {
            try
            {
                Convert.FromBase64String(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static bool IsDocument(string name) =>
            new[] { "pdf", "xls", "xlsx", "doc", "docx" }.Any(t => name.EndsWith(t, StringComparison.OrdinalIgnoreCase));

        static string ContentType(string name)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".xml": return "application/xml";
                default: return "application/octet-stream";
            }
        }

        // A stored file as sent, or for a file of the seed its text as a PDF.
        static byte[] FileBytes(JsonObject file, string name) =>
            file["Contents"] != null ? Convert.FromBase64String((string)file["Contents"]) : Pdf.Build(file["Text"]?.AsArray().Select(l => (string)l) ?? new[] { name });

        static IResult FileOf(JsonObject file, string name) =>
            Results.File(FileBytes(file, name), (string)file["ContentType"] ?? ContentType(name), name);

        static string Size(int bytes) => bytes < 1024 ? bytes + " B" : (bytes / 1024.0).ToString("0.#", CultureInfo.InvariantCulture) + " KB";
        #endregion
    }
}

// Stand-in for the ERP backend: HumanResources/ attendances, leaves, their approval reports, the
// leave balance summary, shifts and job descriptions.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GeosServer
{
    public static class AttendancesLeavesApi
    {
        // Enumerated lists: work types, leave types, attendance and leave statuses.
        const int WorkTypes = 33, LeaveTypes = 32, Statuses = 97;
        const int Draft = 1618, Approved = 1619, PendingApproval = 1620;

        public static void Map(RouteGroupBuilder api, Store store)
        {
            ResolveDays(store);

            api.MapGet("/HumanResources/Shifts/List", () => Store.Ok("Shifts", Store.Array(store["shifts"])));

            api.MapGet("/HumanResources/JobDescriptions/List", () => Store.Ok("JobDescriptions", Store.Array(store["jobDescriptions"])));

            #region Attendances

            // The employee's attendances whose check-in falls in the period.
            api.MapGet("/HumanResources/Attendance/List", (string fromDate, string toDate, int idEmployee) =>
            {
                lock (store.Lock)
                {
                    var from = HumanResourcesApi.Date(fromDate);
                    var to = HumanResourcesApi.Date(toDate);
                    var result = store.All("attendances")
                        .Where(a => (int)a["IdEmployee"] == idEmployee)
                        .Where(a => HumanResourcesApi.Date((string)a["CheckInDate"]) >= from && HumanResourcesApi.Date((string)a["CheckInDate"]) <= to)
                        .Select(Public);
                    return Store.Ok("Attendance", new JsonArray(result.ToArray()));
                }
            });

            api.MapPost("/HumanResources/Attendance", async (HttpRequest request, int idEmployee) =>
            {
                var form = await request.ReadFormAsync();
                lock (store.Lock)
                {
                    var error = CheckAttendance(store, form);
                    if (error != null)
                        return Store.Fail(400, error);
                    var attendance = new JsonObject
                    {
                        ["Id"] = store.NextId("attendances"),
                        ["IdEmployee"] = idEmployee,
                        ["Status"] = Value(store, Statuses, Draft),
                        ["IsRegisteredManually"] = true,
                        ["Creator"] = Creator(store, int.Parse(form["CreatorId"])),
                        ["CreationDate"] = (string)form["CreationDate"],
                        ["Reporter"] = new JsonObject { ["Platform"] = "APP" }
                    };
                    SetAttendance(store, attendance, form);
                    if (!string.IsNullOrEmpty(form["Latitude"]) && !string.IsNullOrEmpty(form["Longitude"]))
                        attendance["Location"] = new JsonObject
                        {
                            ["Latitude"] = Number(form["Latitude"]),
                            ["Longitude"] = Number(form["Longitude"])
                        };
                    store["attendances"].Add(attendance);
                    return Store.Ok("Attendance", new JsonObject { ["id"] = (int)attendance["Id"] });
                }
            });

            api.MapPut("/HumanResources/Attendance", async (HttpRequest request, int idAttendance) =>
            {
                var form = await request.ReadFormAsync();
                lock (store.Lock)
                {
                    var attendance = store.All("attendances").FirstOrDefault(a => (int)a["Id"] == idAttendance);
                    if (attendance == null)
                        return Store.Fail(404, "Attendance " + idAttendance + " not found");
                    if ((int)attendance["Status"]["Id"] == Approved)
                        return Store.Fail(409, "An approved attendance cannot be changed");
                    var error = CheckAttendance(store, form);
                    if (error != null)
                        return Store.Fail(400, error);
                    SetAttendance(store, attendance, form);
                    attendance["ModificationDate"] = (string)form["ModificationDate"];
                    attendance["ModifierId"] = int.Parse(form["ModifierId"]);
                    return Store.Ok();
                }
            });

            api.MapDelete("/HumanResources/Attendance", (int idAttendance) =>
            {
                lock (store.Lock)
                {
                    var attendance = store.All("attendances").FirstOrDefault(a => (int)a["Id"] == idAttendance);
                    if (attendance == null)
                        return Store.Fail(404, "Attendance " + idAttendance + " not found");
                    if ((int)attendance["Status"]["Id"] == Approved)
                        return Store.Fail(409, "An approved attendance cannot be deleted");
                    store["attendances"].Remove(attendance);
                    return Store.Ok();
                }
            });

            // A request for approval: the listed drafts of the employee go to the approver.
            api.MapPost("/HumanResources/Attendance/Reports", (int idEmployee, JsonObject body) =>
            {
                lock (store.Lock)
                {
                    var ids = body["AttendanceIdList"]?.AsArray().Select(i => (int)i).ToList() ?? new List<int>();
                    var items = store.All("attendances").Where(a => ids.Contains((int)a["Id"])).ToList();
                    var error = CheckReport(store, idEmployee, ids, items, body, "attendance");
                    if (error != null)
                        return Store.Fail(400, error);
                    var report = Report(store, "attendanceReports", idEmployee, body, "AttendanceIdList");
                    foreach (var a in items)
                        a["Status"] = Value(store, Statuses, PendingApproval);
                    return Store.Ok("AttendanceReport", new JsonObject { ["id"] = (int)report["Id"] });
                }
            });

            #endregion

            #region Leaves

            // The employee's leaves that touch the period; with Split, a leave of several days
            // comes as one entry a day, all under the leave's Id.
            api.MapGet("/HumanResources/Leaves/List", (string fromDate, string toDate, bool? split, int idEmployee) =>
            {
                lock (store.Lock)
                {
                    var from = HumanResourcesApi.Date(fromDate);
                    var to = HumanResourcesApi.Date(toDate);
                    var result = new JsonArray();
                    foreach (var leave in store.All("leaves").Where(l => (int)l["IdEmployee"] == idEmployee))
                    {
                        var start = HumanResourcesApi.Date((string)leave["StartDate"]);
                        var end = HumanResourcesApi.Date((string)leave["EndDate"]);
                        if (end < from || start > to)
                            continue;
                        if (split != true || start == end)
                        {
                            result.Add(Public(leave));
                            continue;
                        }
                        for (var day = start; day <= end; day = day.AddDays(1))
                        {
                            if (day < from || day > to)
                                continue;
                            var one = Public(leave);
                            one["StartDate"] = day.ToString("yyyy-MM-dd");
                            one["EndDate"] = day.ToString("yyyy-MM-dd");
                            result.Add(one);
                        }
                    }
                    return Store.Ok("Leaves", result);
                }
            });

            api.MapPost("/HumanResources/Leaves", async (HttpRequest request, int idEmployee) =>
            {
                var form = await request.ReadFormAsync();
                lock (store.Lock)
                {
                    var error = CheckLeave(store, form);
                    if (error != null)
                        return Store.Fail(400, error);
                    var leave = new JsonObject
                    {
                        ["Id"] = store.NextId("leaves"),
                        ["IdEmployee"] = idEmployee,
                        ["Status"] = Value(store, Statuses, Draft),
                        ["Creator"] = Creator(store, int.Parse(form["CreatorId"])),
                        ["CreationDate"] = (string)form["CreationDate"]
                    };
                    SetLeave(store, leave, form);
                    store["leaves"].Add(leave);
                    return Store.Ok("Leave", new JsonObject { ["id"] = (int)leave["Id"] });
                }
            });

            api.MapPut("/HumanResources/Leaves", async (HttpRequest request, int idLeave) =>
            {
                var form = await request.ReadFormAsync();
                lock (store.Lock)
                {
                    var leave = store.All("leaves").FirstOrDefault(l => (int)l["Id"] == idLeave);
                    if (leave == null)
                        return Store.Fail(404, "Leave " + idLeave + " not found");
                    if ((int)leave["Status"]["Id"] == Approved)
                        return Store.Fail(409, "An approved leave cannot be changed");
                    var error = CheckLeave(store, form);
                    if (error != null)
                        return Store.Fail(400, error);
                    SetLeave(store, leave, form);
                    leave["ModificationDate"] = (string)form["ModificationDate"];
                    leave["ModifierId"] = int.Parse(form["ModifierId"]);
                    return Store.Ok();
                }
            });

            api.MapDelete("/HumanResources/Leaves", (int idLeave) =>
            {
                lock (store.Lock)
                {
                    var leave = store.All("leaves").FirstOrDefault(l => (int)l["Id"] == idLeave);
                    if (leave == null)
                        return Store.Fail(404, "Leave " + idLeave + " not found");
                    if ((int)leave["Status"]["Id"] == Approved)
                        return Store.Fail(409, "An approved leave cannot be deleted");
                    store["leaves"].Remove(leave);
                    return Store.Ok();
                }
            });

            api.MapPost("/HumanResources/Leaves/Reports", (int idEmployee, JsonObject body) =>
            {
                lock (store.Lock)
                {
                    var ids = body["LeavesIdList"]?.AsArray().Select(i => (int)i).Distinct().ToList() ?? new List<int>();
                    var items = store.All("leaves").Where(l => ids.Contains((int)l["Id"])).ToList();
                    var error = CheckReport(store, idEmployee, ids, items, body, "leave");
                    if (error != null)
                        return Store.Fail(400, error);
                    var report = Report(store, "leaveReports", idEmployee, body, "LeavesIdList");
                    foreach (var l in items)
                        l["Status"] = Value(store, Statuses, PendingApproval);
                    return Store.Ok("LeavesReport", new JsonObject { ["id"] = (int)report["Id"] });
                }
            });

            // The employee's leave entitlements of the year, one entry per leave type.
            api.MapGet("/HumanResources/Leaves/Summary", (int year, int idEmployee, string plants) =>
            {
                lock (store.Lock)
                {
                    var employee = store.All("employees").FirstOrDefault(e => (int)e["Id"] == idEmployee);
                    if (employee == null)
                        return Store.Fail(404, "Employee " + idEmployee + " not found");
                    var wanted = HumanResourcesApi.List(plants);
                    if (wanted.Count > 0 && !wanted.Contains((string)employee["Location"]))
                        return Store.Ok("Leaves", new JsonArray());
                    var types = store.All("leaveEntitlements")
                        .Where(e => (int)e["IdEmployee"] == idEmployee && (int)e["Year"] == year)
                        .Select(e => Store.Copy(e["Type"]));
                    var copy = (JsonObject)Store.Copy(employee);
                    copy.Remove("Photo");
                    copy.Remove("Active");
                    var summary = new JsonObject { ["Employee"] = copy, ["Types"] = new JsonArray(types.ToArray()) };
                    return Store.Ok("Leaves", new JsonArray(summary));
                }
            });

            #endregion
        }

        #region Helpers

        // Seed dates written as "today", "today+N" or "today-N" are days counted from the day the
        // server starts, and a Year of 0 or -N is this year or N years before, so that the seeded
        // records stay inside the app's default periods.
        static void ResolveDays(Store store)
        {
            var today = DateTime.Today;
            foreach (var name in new[] { "attendances", "leaves", "holidays", "leaveEntitlements" })
                foreach (var item in store.All(name))
                    foreach (var (key, value) in item.ToList())
                    {
                        if (value is JsonValue v && v.TryGetValue(out string text))
                        {
                            var match = Regex.Match(text, @"^today([+-]\d+)?$");
                            if (match.Success)
                                item[key] = today.AddDays(match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0).ToString("yyyy-MM-dd");
                        }
                        else if (key == "Year" && value is JsonValue y && y.TryGetValue(out int offset) && offset <= 0)
                        {
                            item[key] = today.Year + offset;
                        }
                    }
        }

        // A record as the list gives it: without the owner and the attachment's contents.
        static JsonObject Public(JsonObject item)
        {
            var copy = (JsonObject)Store.Copy(item);
            copy.Remove("IdEmployee");
            copy.Remove("AttachmentContents");
            return copy;
        }

        // The value of an enumerated list as records carry it: Id and Name.
        static JsonObject Value(Store store, int idEnumerated, int id)
        {
            var value = store.All("enumerated").Where(e => (int)e["IdEnumerated"] == idEnumerated)
                .SelectMany(e => e["Values"].AsArray().Select(v => v.AsObject()))
                .FirstOrDefault(v => (int)v["Id"] == id);
            return value == null ? null : new JsonObject { ["Id"] = id, ["Name"] = (string)value["Name"] };
        }

        static JsonObject Shift(Store store, int id)
        {
            var shift = store.All("shifts").FirstOrDefault(s => (int)s["Id"] == id);
            return shift == null ? null : new JsonObject
            {
                ["Id"] = id,
                ["Name"] = (string)shift["Name"],
                ["BreakTime"] = (string)shift["MonBreakTime"]
            };
        }

        static JsonObject Creator(Store store, int idUser)
        {
            var user = store.All("users").FirstOrDefault(u => (int)u["Id"] == idUser);
            return new JsonObject
            {
                ["Id"] = idUser,
                ["FullName"] = user == null ? "" : (string)user["FirstName"] + " " + (string)user["LastName"]
            };
        }

        static DateTime? When(string date, string time) =>
            DateTime.TryParseExact(date + " " + time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var when) ? when : null;

        static double Number(string text) => double.Parse(text.Replace(',', '.'), CultureInfo.InvariantCulture);

        static string CheckAttendance(Store store, IFormCollection form)
        {
            var checkIn = When(form["CheckInDate"], form["CheckInTime"]);
            var checkOut = When(form["CheckOutDate"], form["CheckOutTime"]);
            if (checkIn == null || checkOut == null)
                return "Check-in and check-out need a date (yyyy-MM-dd) and a time (HH:mm)";
            if (checkOut <= checkIn)
                return "The check-out must be later than the check-in";
            if (!int.TryParse(form["TypeId"], out var type) || Value(store, WorkTypes, type) == null)
                return "Unknown work type " + form["TypeId"];
            if (!int.TryParse(form["ShiftId"], out var shift) || Shift(store, shift) == null)
                return "Unknown shift " + form["ShiftId"];
            return null;
        }

        static void SetAttendance(Store store, JsonObject attendance, IFormCollection form)
        {
            attendance["CheckInDate"] = (string)form["CheckInDate"];
            attendance["CheckInTime"] = (string)form["CheckInTime"];
            attendance["CheckOutDate"] = (string)form["CheckOutDate"];
            attendance["CheckOutTime"] = (string)form["CheckOutTime"];
            attendance["Type"] = Value(store, WorkTypes, int.Parse(form["TypeId"]));
            attendance["Shift"] = Shift(store, int.Parse(form["ShiftId"]));
        }

        static string CheckLeave(Store store, IFormCollection form)
        {
            var start = When(form["StartDate"], form["StartTime"]);
            var end = When(form["EndDate"], form["EndTime"]);
            if (start == null || end == null)
                return "Start and end need a date (yyyy-MM-dd) and a time (HH:mm)";
            if (end <= start)
                return "The end of the leave must be later than its start";
            if (!int.TryParse(form["TypeId"], out var type) || Value(store, LeaveTypes, type) == null)
                return "Unknown leave type " + form["TypeId"];
            if (!int.TryParse(form["ShiftId"], out var shift) || Shift(store, shift) == null)
                return "Unknown shift " + form["ShiftId"];
            var file = form.Files["Attachment"];
            if (file != null && !file.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return "The attachment must be a PDF file";
            return null;
        }

        // A leave from 00:00/00:01 to 23:59 takes whole days. A leave sent without a file keeps
        // the one it has.
        static void SetLeave(Store store, JsonObject leave, IFormCollection form)
        {
            leave["StartDate"] = (string)form["StartDate"];
            leave["StartTime"] = (string)form["StartTime"];
            leave["EndDate"] = (string)form["EndDate"];
            leave["EndTime"] = (string)form["EndTime"];
            leave["AllDayEvent"] = ((string)form["StartTime"] == "00:00" || (string)form["StartTime"] == "00:01") && (string)form["EndTime"] == "23:59";
            leave["Type"] = Value(store, LeaveTypes, int.Parse(form["TypeId"]));
            leave["Shift"] = Shift(store, int.Parse(form["ShiftId"]));
            leave["Remarks"] = (string)form["Remarks"] ?? "";
            var file = form.Files["Attachment"];
            if (file != null)
            {
                using var memory = new MemoryStream();
                file.CopyTo(memory);
                leave["Attachment"] = file.FileName;
                leave["AttachmentContents"] = Convert.ToBase64String(memory.ToArray());
            }
            else if (leave["Attachment"] == null)
            {
                leave["Attachment"] = "";
            }
        }

        static string CheckReport(Store store, int idEmployee, List<int> ids, List<JsonObject> items, JsonObject body, string what)
        {
            if (ids.Count == 0)
                return "No " + what + " to send";
            if (items.Count < ids.Count)
                return "Unknown " + what + " in the list";
            if (items.Any(i => (int)i["IdEmployee"] != idEmployee))
                return "Every " + what + " must be of employee " + idEmployee;
            if (items.Any(i => (int)i["Status"]["Id"] != Draft))
                return "Only draft records can be sent for approval";
            var approver = (int?)body["ApproverId"] ?? 0;
            if (!store.All("employees").Any(e => (int)e["Id"] == approver))
                return "Unknown approver " + approver;
            return null;
        }

        static JsonObject Report(Store store, string name, int idEmployee, JsonObject body, string listKey)
        {
            var report = new JsonObject
            {
                ["Id"] = store.NextId(name),
                ["IdEmployee"] = idEmployee,
                ["ApproverId"] = (int)body["ApproverId"],
                [listKey] = Store.Copy(body[listKey]),
                ["CreationDate"] = (string)body["CreationDate"],
                ["CreatorId"] = (int?)body["CreatorId"] ?? 0
            };
            store[name].Add(report);
            return report;
        }

        #endregion
    }
}

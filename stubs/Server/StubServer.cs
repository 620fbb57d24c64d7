// Stand-in for the scheduling API server (paths under /qsrmobileapi/) and the chat service (paths under /rest/ws/):
// every call the app makes, answered from the in-memory ServerState. JSON in and out with Newtonsoft, as the app reads it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SymeRia.Server
{
    public static class StubServer
    {
        public static ServerState State { get; private set; }

        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Anonymous = { "token", "api/users/appinfo/", "api/demo/externallink/", "api/scheduler/checkcompany", "api/scheduler/checkphonenumber", "api/scheduler/serviceinfolist" };

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var st = State = ServerState.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            var app = builder.Build();

            // One request at a time; api/ calls other than the login ones need a live Bearer token.
            var gate = new SemaphoreSlim(1, 1);
            app.Use(async (c, next) =>
            {
                await gate.WaitAsync();
                try
                {
                    var path = c.Request.Path.Value ?? "";
                    if (path.StartsWith("/qsrmobileapi/", StringComparison.OrdinalIgnoreCase) && !Anonymous.Any(a => path.Substring(14).StartsWith(a, StringComparison.OrdinalIgnoreCase)))
                    {
                        var auth = c.Request.Headers.Authorization.ToString();
                        var me = auth.StartsWith("Bearer ") ? ByPhone(st, TokenPhone(st, "access", auth.Substring(7).Trim())) : null;
                        if (me == null)
                        {
                            c.Response.StatusCode = 401;
                            return;
                        }
                        c.Items["me"] = me;
                    }
                    await next();
                }
                finally
                {
                    gate.Release();
                }
            });

            var q = app.MapGroup("/qsrmobileapi");

            // ---- Login ----
            q.MapGet("api/users/appinfo/{client}/{platform}/{version}", (string client, string platform, string version) =>
                Results.Text(int.TryParse(version, out var v) && v < st.MinimumVersion ? "UPDATE" : "OK", "text/plain"));

            q.MapGet("api/demo/externallink/{client}", (string client) => Json(st.ShowAppReview));

            q.MapPost("api/scheduler/checkcompany", async (HttpContext c) =>
            {
                var e = ByPhone(st, Str(await Body(c.Request), "PhoneNumber"));
                return e == null ? Results.Text("Phone number not registered", statusCode: 400) : Json(e.Units.Select(m => st.Unit(m.UnitID).UnitName).ToList());
            });

            // Makes the 4-digit login code for the phone; the SMS gateway is not rebuilt, so the text goes to the console.
            q.MapPost("api/scheduler/checkphonenumber", async (HttpContext c) =>
            {
                var e = ByPhone(st, Str(await Body(c.Request), "PhoneNumber"));
                if (e == null)
                    return Results.Text("Phone number not registered", statusCode: 400);
                var code = Random.Shared.Next(1000, 10000).ToString();
                st.Codes[e.Phone] = (code, DateTime.Now.AddMinutes(10));
                st.LastSmsPhone = e.Phone;
                st.LastSmsCode = code;
                Console.WriteLine($"SMS to {e.Phone}: {code}");
                return Json(ServiceInfo(c, st));
            });

            q.MapPost("api/scheduler/serviceinfolist", (HttpContext c) => Json(new[] { ServiceInfo(c, st) }));

            q.MapPost("token", async (HttpContext c) =>
            {
                var f = await Body(c.Request);
                string phone = null;
                if (Str(f, "grant_type") == "password")
                {
                    var user = Str(f, "username") ?? "";
                    if (st.Codes.TryGetValue(user, out var code) && code.Code == Str(f, "password") && code.Expires > DateTime.Now)
                    {
                        st.Codes.Remove(user);
                        phone = user;
                    }
                }
                else if (Str(f, "grant_type") == "refresh_token")
                {
                    phone = TokenPhone(st, "refresh", Str(f, "refresh_token"));
                }
                if (phone == null)
                    return Results.Text("{\"error\":\"invalid_grant\"}", "application/json", statusCode: 400);

                // A refresh token outlives the access token (90 days), as the real API's do.
                var expires = Now().AddMinutes(st.TokenMinutes);
                return Json(new { AccessToken = Token(st, "access", phone, expires), RefreshToken = Token(st, "refresh", phone, Now().AddDays(90)), ServerName = st.DatabaseServerName, Expires = expires });
            });

            q.MapPost("api/push/token", async (HttpContext c) => { st.PushTokens.Add(Stamp(await Body(c.Request), Me(c))); return Json(true); });

            // ---- Employee, units, settings ----
            q.MapGet("api/scheduler/unit", (HttpContext c) => Json(Me(c).Units.Select(m => new { st.Unit(m.UnitID).UnitName, m.UnitID, st.Company.CompanyID, m.EmployeeID }).ToList()));

            q.MapGet("api/scheduler/firstdayofweek/{date}", (string date) => Json(st.FirstDayOfWeek(PathDate(date))));
            q.MapGet("api/scheduler/firsthourofday", () => Json(st.Company.FirstHourOfDay));
            q.MapGet("api/scheduler/getrequestoffsetting/{unitID}", (short unitID) => Json(st.Unit(unitID)?.RequestOffEnabled ?? false));
            q.MapGet("api/scheduler/getavailabilitysetting/{unitID}", (short unitID) => Json(st.Unit(unitID)?.AvailabilityEnabled ?? false));
            q.MapGet("api/scheduler/getmaximumrequestoffdays/{unitID}", (short unitID) => Json(st.Unit(unitID)?.MaxRequestOffDays ?? 0));

            // ---- Schedules ----
            q.MapGet("api/scheduler/schedule/{from}/{to}", (HttpContext c, string from, string to) =>
            {
                DateTime f = PathDate(from), t = PathDate(to);
                var me = Me(c);
                return Json(Order(MyShifts(st, me).Select(s => Row(st, s))
                    .Concat(MyRequestsOff(st, me).Where(r => r.Status == "Approved").SelectMany(r => OffRows(st, r)))
                    .Where(r => (DateTime)r["BusinessDate"] >= f && (DateTime)r["BusinessDate"] <= t)));
            });

            q.MapGet("api/scheduler/fullschedule", (HttpContext c) =>
            {
                var me = Me(c);
                return Json(Order(MyShifts(st, me).Where(s => !s.Off).Select(s => Row(st, s))
                    .Concat(MyRequestsOff(st, me).Where(r => r.Status == "Approved" || r.Status == "Pending").SelectMany(r => OffRows(st, r)))
                    .Where(r => (DateTime)r["BusinessDate"] >= DateTime.Today)));
            });

            q.MapGet("api/scheduler/availableshift/{from}/{to}", (HttpContext c, string from, string to) =>
            {
                DateTime f = PathDate(from), t = PathDate(to);
                var me = Me(c);
                return Json(st.Shifts.Where(s => s.Posted && me.In(s.UnitID) != null && s.Date >= f && s.Date <= t).OrderBy(s => s.StartTime).Select(s =>
                {
                    var r = Row(st, s);
                    var req = st.ShiftRequests.FirstOrDefault(x => x.ScheduleID == s.ScheduleID && Mine(me, x.UnitID, x.EmployeeID));
                    r["DateRequested"] = req?.At ?? DateTime.MinValue;
                    r["ShiftStatus"] = req == null ? "Available" : "Pending";
                    return r;
                }).ToList());
            });

            q.MapGet("api/scheduler/employeeworkingondate/{companyID}/{unitID}/{date}", (HttpContext c, short companyID, short unitID, string date) =>
            {
                var d = PathDate(date);
                return Json(Me(c).In(unitID) == null ? new List<Dictionary<string, object>>()
                    : st.Shifts.Where(s => s.UnitID == unitID && s.Date == d && !s.Off).OrderBy(s => s.StartTime).Select(s => Row(st, s)).ToList());
            });

            // Colleagues of that unit who do the job and are free then (neither working nor off).
            q.MapGet("api/scheduler/employeenotified/{companyID}/{unitID}/{employeeID}/{jobID}/{date}/{start}/{end}",
                (short companyID, short unitID, int employeeID, int jobID, string date, string start, string end) =>
            {
                DateTime d = PathDate(date), s = PathDate(start), e = PathDate(end);
                var u = st.Unit(unitID);
                return Json(st.Employees.Select(emp => (emp, m: emp.In(unitID)))
                    .Where(x => u != null && x.m != null && x.m.EmployeeID != employeeID && x.m.JobIDs.Contains(jobID)
                        && !st.Shifts.Any(sh => !sh.Off && sh.EmployeeID != 0 && st.Employee(sh.UnitID, sh.EmployeeID) == x.emp && sh.StartTime < e && s < sh.EndTime)
                        && !st.RequestsOff.Any(r => r.Status == "Approved" && st.Employee(r.UnitID, r.EmployeeID) == x.emp && r.FromDate <= d && d <= r.ToDate))
                    .Select(x =>
                    {
                        var r = Who(st, x.emp, u, x.m.EmployeeID);
                        r["JobID"] = jobID;
                        r["JobName"] = st.Job(jobID)?.JobName;
                        r["BusinessDate"] = d;
                        r["StartTime"] = s;
                        r["EndTime"] = e;
                        return r;
                    }).ToList());
            });

            // ---- Shift trading ----
            q.MapPost("api/scheduler/postshift", async (HttpContext c) =>
            {
                var b = await Body(c.Request);
                var s = FindShift(st, b);
                if (s == null || s.Off || !Mine(Me(c), s.UnitID, s.EmployeeID) || st.Unit(s.UnitID).DisableShiftTrade)
                    return Json(false);
                s.Posted = true;
                s.Comments = Str(b, "Comments");
                return Json(true);
            });

            q.MapPost("api/scheduler/unpostshift", async (HttpContext c) =>
            {
                var s = FindShift(st, await Body(c.Request));
                if (s == null || !s.Posted || !Mine(Me(c), s.UnitID, s.EmployeeID))
                    return Json(false);
                s.Posted = false;
                st.ShiftRequests.RemoveAll(r => r.ScheduleID == s.ScheduleID);
                return Json(true);
            });

            q.MapPost("api/scheduler/requestshift", async (HttpContext c) =>
            {
                var me = Me(c);
                var s = FindShift(st, await Body(c.Request));
                var m = s == null ? null : me.In(s.UnitID);
                if (s == null || !s.Posted || m == null || m.EmployeeID == s.EmployeeID)
                    return Json(false);
                st.ShiftRequests.RemoveAll(r => r.ScheduleID == s.ScheduleID && r.UnitID == m.UnitID && r.EmployeeID == m.EmployeeID);
                st.ShiftRequests.Add(new ShiftRequest { ScheduleID = s.ScheduleID, UnitID = m.UnitID, EmployeeID = m.EmployeeID, At = Now() });
                return Json(true);
            });

            q.MapPost("api/scheduler/cancelshiftrequest", async (HttpContext c) =>
            {
                var me = Me(c);
                var s = FindShift(st, await Body(c.Request));
                return Json(s != null && st.ShiftRequests.RemoveAll(r => r.ScheduleID == s.ScheduleID && Mine(me, r.UnitID, r.EmployeeID)) > 0);
            });

            q.MapPost("api/scheduler/checkavailableshift", async (HttpContext c) =>
            {
                var me = Me(c);
                var s = FindShift(st, await Body(c.Request));
                return Json(s == null || !s.Posted ? "NotPosted"
                    : Mine(me, s.UnitID, s.EmployeeID) ? "HasPosted"
                    : st.ShiftRequests.Any(r => r.ScheduleID == s.ScheduleID && Mine(me, r.UnitID, r.EmployeeID)) ? "HasRequested" : "Available");
            });

            q.MapPost("api/scheduler/getrequestedemployeelist", async (HttpContext c) =>
            {
                var s = FindShift(st, await Body(c.Request));
                var names = s == null ? new List<string>() : st.ShiftRequests.Where(r => r.ScheduleID == s.ScheduleID).OrderBy(r => r.At).Select(r => st.Employee(r.UnitID, r.EmployeeID)?.Name).ToList();
                return Json(names.Count == 0 ? "None" : string.Join(", ", names));
            });

            q.MapPost("api/scheduler/postnotifiedemployee", async (HttpContext c) =>
            {
                var me = Me(c);
                foreach (var r in (JArray)await Body(c.Request))
                {
                    var unitID = Get<short>(r, "UnitID");
                    var sender = me.In(unitID);
                    AddMessage(st, unitID, Get<int>(r, "EmployeeID"), sender?.EmployeeID ?? 0, me.Name, "Shift available",
                        $"{me.Name} posted a shift on {Get<DateTime>(r, "BusinessDate"):dddd, MMMM d}, {Span(Get<DateTime>(r, "StartTime"), Get<DateTime>(r, "EndTime"))} ({Str(r, "JobName")}, {Str(r, "UnitName")})."
                        + (string.IsNullOrEmpty(Str(r, "Comments")) ? "" : "<br>Comment: " + Str(r, "Comments")) + "<br>Open the shift list to request it.");
                }
                return Json(true);
            });

            q.MapPost("api/scheduler/checkrequestedshift", async (HttpContext c) =>
            {
                var me = Me(c);
                var s = FindShift(st, await Body(c.Request));
                return Json(s != null && (st.PickRequests.Any(p => p.ScheduleID == s.ScheduleID && p.Status != "Rejected" && Mine(me, p.UnitID, p.EmployeeID))
                    || st.ShiftRequests.Any(r => r.ScheduleID == s.ScheduleID && Mine(me, r.UnitID, r.EmployeeID))));
            });

            // A direct trade request from the roster: a message to the shift's owner (the unit's manager for an open shift).
            q.MapPost("api/scheduler/requesttopickshift", async (HttpContext c) =>
            {
                var me = Me(c);
                var b = await Body(c.Request);
                var s = FindShift(st, b);
                var m = s == null ? null : me.In(s.UnitID);
                if (s == null || s.Off || m == null || m.EmployeeID == s.EmployeeID)
                    return Json(false);
                var msg = AddMessage(st, s.UnitID, s.EmployeeID, m.EmployeeID, me.Name, "You have a request for direct shift trade",
                    $"{me.Name} has requested your shift on {s.Date:dddd, MMMM d} ({st.Job(s.JobID)?.JobName}, {Span(s.StartTime, s.EndTime)}, {st.Unit(s.UnitID).UnitName})."
                    + (string.IsNullOrEmpty(Str(b, "Comments")) ? "" : "<br>Message: " + Str(b, "Comments")));
                st.PickRequests.Add(new PickRequest { ScheduleID = s.ScheduleID, UnitID = m.UnitID, EmployeeID = m.EmployeeID, MessageID = msg.MessageID, Status = "Pending" });
                return Json(true);
            });

            q.MapPost("api/scheduler/pickshiftresult", async (HttpContext c) =>
            {
                var me = Me(c);
                var b = await Body(c.Request);
                var msg = FindMessage(st, me, b);
                var p = msg == null ? null : st.PickRequests.FirstOrDefault(x => x.MessageID == msg.MessageID);
                var s = p == null ? null : st.Shifts.FirstOrDefault(x => x.ScheduleID == p.ScheduleID);
                if (s == null || p.Status != "Pending")
                    return Json(false);
                var accepted = Str(b, "Status") == "Accept";
                p.Status = accepted ? "Accepted" : "Rejected";
                msg.Status = Str(b, "Status");
                msg.New = "N";
                AddMessage(st, p.UnitID, p.EmployeeID, s.EmployeeID, me.Name, "Shift trade request " + (accepted ? "accepted" : "declined"),
                    $"{me.Name} has {(accepted ? "accepted" : "declined")} your request for the shift on {s.Date:dddd, MMMM d} ({Span(s.StartTime, s.EndTime)})."
                    + (accepted ? "<br>The trade is pending manager approval." : ""));
                return Json(true);
            });

            // A message to everyone working in the unit on that date (and at that time, when given).
            q.MapPost("api/scheduler/requesttowork", async (HttpContext c) =>
            {
                var me = Me(c);
                var b = await Body(c.Request);
                var unitID = Get<short>(b, "UnitID");
                var m = me.In(unitID);
                var date = Get<DateTime>(b, "ShortDate").Date;
                var from = Str(b, "From") ?? "";
                var window = Regex.Match(from, @"from\s+(\S+)\s+to\s+(\S+)");
                var working = st.Shifts.Where(s => s.UnitID == unitID && s.Date == date && !s.Off && s.EmployeeID != 0 && s.EmployeeID != m?.EmployeeID
                    && (!window.Success || (s.StartTime < date + TimeSpan.Parse(window.Groups[2].Value) && date + TimeSpan.Parse(window.Groups[1].Value) < s.EndTime)))
                    .Select(s => s.EmployeeID).Distinct().ToList();
                if (m == null || working.Count == 0)
                    return Json(false);
                foreach (var id in working)
                    AddMessage(st, unitID, id, m.EmployeeID, me.Name, Str(b, "MsgSubject"), $"{me.Name} would like to work on {date:dddd, MMMM d}{from}.<br>{Str(b, "MsgBody")}");
                return Json(true);
            });

            // ---- Messages ----
            q.MapGet("api/scheduler/getmessage", (HttpContext c) => Json(MyMessages(st, Me(c)).OrderByDescending(m => m.SentAt).GroupBy(m => m.SentAt.Date)
                .Select(g => new { messages = g.Select(m => Msg(st, m)).ToList() }).ToList()));

            q.MapPost("api/scheduler/markmessage", async Task<IResult> (HttpContext c) => Json(MarkRead(st, Me(c), new[] { await Body(c.Request) })));
            q.MapPost("api/scheduler/markmassmessage", async Task<IResult> (HttpContext c) => Json(MarkRead(st, Me(c), (JArray)await Body(c.Request))));

            q.MapPost("api/scheduler/userreaction", async (HttpContext c) => { st.Reactions.Add(Stamp(await Body(c.Request), Me(c))); return Json(true); });
            q.MapPost("api/scheduler/feedback", async (HttpContext c) => { st.Feedback.Add(Stamp(await Body(c.Request), Me(c))); return Json(true); });
            q.MapPost("api/scheduler/chatnotificationsetting", async (HttpContext c) =>
            {
                var b = Stamp(await Body(c.Request), Me(c));
                st.NotificationSettings.RemoveAll(x => (string)x["DeviceID"] == (string)b["DeviceID"]);
                st.NotificationSettings.Add(b);
                return Json(true);
            });

            // The web chat's request parameter for a chat credential base64("phone:deviceKey").
            q.MapGet("api/scheduler/chaturl/{**token}", (string token) =>
            {
                var user = ChatUserOf(st, token);
                if (user == null)
                    return Results.Text("Unknown chat user", statusCode: 400);
                var key = NewKey();
                st.ChatSessions[key] = user.userId;
                return Json(key);
            });

            // ---- Requests off ----
            q.MapGet("api/scheduler/getrequestoff", (HttpContext c) => Json(MyRequestsOff(st, Me(c)).OrderBy(r => r.FromDate).Select(r => new Dictionary<string, object>
            {
                ["RequestOffID"] = r.RequestOffID, ["CompanyID"] = st.Company.CompanyID, ["UnitID"] = r.UnitID, ["UnitName"] = st.Unit(r.UnitID).UnitName,
                ["TimeMode"] = r.TimeMode, ["FromDate"] = r.FromDate, ["ToDate"] = r.ToDate,
                ["FromTime"] = r.FromTime == null ? TimeSpan.Zero : TimeSpan.Parse(r.FromTime), ["ToTime"] = r.ToTime == null ? TimeSpan.Zero : TimeSpan.Parse(r.ToTime),
                ["Reason"] = r.Reason, ["Status"] = r.Status, ["RequestedAt"] = "Requested " + r.RequestedAt.ToString("MM/dd/yyyy h:mm tt", Inv)
            }).ToList()));

            q.MapGet("api/scheduler/getblockrequestoffdate", (HttpContext c) => Json(st.Units.Where(u => Me(c).In(u.UnitID) != null)
                .SelectMany(u => u.BlockedDates.Select(b => new { b.Date, u.UnitID, b.Notes })).ToList()));

            q.MapGet("api/scheduler/getearliestallowedrequestoffdate", () => Json(DateTime.Today.AddDays(st.Company.RequestOffLeadDays)));

            q.MapPost("api/scheduler/requestoff", async (HttpContext c) =>
            {
                var b = await Body(c.Request);
                var m = Me(c).In(Get<short>(b, "UnitID"));
                if (m == null || !st.Unit(m.UnitID).RequestOffEnabled)
                    return Json(false);
                var specific = Str(b, "TimeMode") == "Specific Time";
                st.RequestsOff.Add(new RequestOff
                {
                    RequestOffID = st.RequestsOff.Select(r => r.RequestOffID).DefaultIfEmpty().Max() + 1, UnitID = m.UnitID, EmployeeID = m.EmployeeID,
                    TimeMode = specific ? "Specific Time" : "All Day", FromDate = Get<DateTime>(b, "FromDate").Date, ToDate = Get<DateTime>(b, "ToDate").Date,
                    FromTime = specific ? Get<TimeSpan>(b, "FromTime").ToString(@"hh\:mm") : null, ToTime = specific ? Get<TimeSpan>(b, "ToTime").ToString(@"hh\:mm") : null,
                    Reason = Str(b, "Reason"), Status = "Pending", RequestedAt = Now()
                });
                return Json(true);
            });

            q.MapPost("api/scheduler/cancelrequestoff", async (HttpContext c) =>
            {
                var id = Get<int>(await Body(c.Request), "RequestOffID");
                var r = MyRequestsOff(st, Me(c)).FirstOrDefault(x => x.RequestOffID == id);
                return Json(r != null && st.RequestsOff.Remove(r));
            });

            // ---- Availability ----
            q.MapGet("api/scheduler/employeeavailability/{companyID}/{unitID}/{employeeID}", (short companyID, short unitID, int employeeID) =>
                Json(AvailRows(st, unitID, employeeID, false)));

            q.MapGet("api/scheduler/getpendingavailability/{companyID}/{unitID}/{employeeID}", (short companyID, short unitID, int employeeID) =>
                Json(AvailRows(st, unitID, employeeID, true)));

            // Stored as the pending change request, replacing an older pending one.
            q.MapPost("api/scheduler/postemployeeavailability", async (HttpContext c) =>
            {
                var rows = (JArray)await Body(c.Request);
                if (rows.Count == 0)
                    return Json(false);
                short unitID = Get<short>(rows[0], "UnitID");
                int employeeID = Get<int>(rows[0], "EmployeeID");
                if (!Mine(Me(c), unitID, employeeID) || !st.Unit(unitID).AvailabilityEnabled)
                    return Json(false);
                st.Availability.RemoveAll(a => a.UnitID == unitID && a.EmployeeID == employeeID && a.Pending);
                st.Availability.Add(new AvailabilitySet
                {
                    UnitID = unitID, EmployeeID = employeeID, Pending = true, ProcessedOn = Now(),
                    Rows = rows.Select(r => new AvailabilityRow
                    {
                        DOW = Str(r, "DOW"), Available = Str(r, "Available"), Comments = Str(r, "Comments"), SelectedIndex = Get<int>(r, "SelectedIndex"),
                        Start = Get<TimeSpan>(r, "StartTime").ToString(@"hh\:mm"), End = Get<TimeSpan>(r, "EndTime").ToString(@"hh\:mm")
                    }).ToList()
                });
                return Json(true);
            });

            // ---- Chat service ----
            var chat = app.MapGroup("/rest/ws");

            chat.MapPost("register/client", async (HttpContext c) =>
            {
                var id = Str(await Body(c.Request), "userId");
                if (string.IsNullOrEmpty(id))
                    return Results.Text("{\"status\":\"error\",\"response\":\"userId is required\"}", "application/json", statusCode: 400);
                return Json(new { deviceKey = Token(st, "chat", id, DateTime.MaxValue) });
            });

            chat.MapPost("user/update", async (HttpContext c) =>
            {
                var user = ChatCaller(c, st);
                if (user == null)
                    return Results.Text("{\"status\":\"error\",\"response\":\"UNAUTHORIZED\"}", "application/json", statusCode: 401);
                user.displayName = Str(await Body(c.Request), "displayName");
                return Json(new { status = "success", response = "success" });
            });

            chat.MapGet("group/filter", (HttpContext c) =>
            {
                var id = c.Request.Headers["Of-User-Id"].ToString();
                return Json(new
                {
                    status = "success",
                    response = st.ChatGroups.Where(g => g.Members.Contains(id)).Select(g => new { g.id, g.name, unreadCount = g.Unread.GetValueOrDefault(id) }).ToList()
                });
            });

            return app;
        }

        // ---- Helpers ----

        static IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o, JsonSettings), "application/json");

        // The app sends JSON (whatever the Content-Type says) or a form (token).
        static async Task<JToken> Body(HttpRequest request)
        {
            var text = (await new StreamReader(request.Body).ReadToEndAsync()).Trim();
            if (text.StartsWith("{") || text.StartsWith("["))
                return JToken.Parse(text);
            var form = new JObject();
            foreach (var kv in QueryHelpers.ParseQuery(text))
                form[kv.Key] = kv.Value.ToString();
            return form;
        }

        static JToken V(JToken t, string name) => (t as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        static string Str(JToken t, string name) => V(t, name)?.Type == JTokenType.Null ? null : (string)V(t, name);

        static T Get<T>(JToken t, string name)
        {
            var v = V(t, name);
            return v == null || v.Type == JTokenType.Null ? default : v.ToObject<T>();
        }

        static JObject Stamp(JToken body, Employee me)
        {
            var o = (JObject)body;
            o["Phone"] = me.Phone;
            return o;
        }

        static DateTime PathDate(string s)
        {
            // The pages write "MM-dd-yyyy" and "MM-dd-yyyy hh:mm tt", some in the phone's culture.
            return DateTime.TryParseExact(s, new[] { "MM-dd-yyyy", "MM-dd-yyyy hh:mm tt" }, Inv, DateTimeStyles.None, out var d) ? d : DateTime.Parse(s, CultureInfo.CurrentCulture);
        }

        static DateTime Now() => new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
        static string NewKey() => Guid.NewGuid().ToString("N");

        // A token the server checks without keeping it, so it outlives a restart: "kind:phone:expiry ticks:signature",
        // the signature being the HMAC-SHA256 of the rest keyed by the data's TokenSecret.
        static string Token(ServerState st, string kind, string phone, DateTime expires)
        {
            var claims = $"{kind}:{phone}:{expires.Ticks}";
            return claims + ":" + Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(st.TokenSecret), Encoding.UTF8.GetBytes(claims)));
        }

        // The phone a token of that kind was issued to, if it is signed with the secret and not expired; else null.
        static string TokenPhone(ServerState st, string kind, string token)
        {
            var parts = (token ?? "").Split(':');
            return parts.Length == 4 && long.TryParse(parts[2], out var ticks) && ticks > DateTime.Now.Ticks && Token(st, kind, parts[1], new DateTime(ticks)) == token ? parts[1] : null;
        }

        static string Span(DateTime start, DateTime end) => start.ToString("h:mm tt", Inv) + " - " + end.ToString("h:mm tt", Inv);

        // The chat user whose credential, base64("phone:deviceKey"), this is; else null. A device key is a token of kind
        // "chat" that never expires, so a credential outlives a restart and its chat user is made again on demand.
        static ChatUser ChatUserOf(ServerState st, string credential)
        {
            string[] parts;
            try
            {
                parts = Encoding.UTF8.GetString(Convert.FromBase64String(credential)).Split(':', 2);
            }
            catch (FormatException)
            {
                return null;
            }
            if (parts.Length != 2 || TokenPhone(st, "chat", parts[1]) != parts[0])
                return null;
            if (!st.ChatUsers.TryGetValue(parts[0], out var user))
                st.ChatUsers[parts[0]] = user = new ChatUser { userId = parts[0] };
            return user;
        }

        static Employee Me(HttpContext c) => (Employee)c.Items["me"];
        static Employee ByPhone(ServerState st, string phone) => st.Employees.FirstOrDefault(e => e.Phone == phone);
        static bool Mine(Employee me, int unitID, int employeeID) => me.Units.Any(m => m.UnitID == unitID && m.EmployeeID == employeeID);
        static IEnumerable<Shift> MyShifts(ServerState st, Employee me) => st.Shifts.Where(s => Mine(me, s.UnitID, s.EmployeeID));
        static IEnumerable<RequestOff> MyRequestsOff(ServerState st, Employee me) => st.RequestsOff.Where(r => Mine(me, r.UnitID, r.EmployeeID));
        static IEnumerable<Message> MyMessages(ServerState st, Employee me) => st.Messages.Where(m => Mine(me, m.UnitID, m.EmployeeID));
        static object ServiceInfo(HttpContext c, ServerState st) => new { ApiUrl = $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/qsrmobileapi/", st.DatabaseServerName };

        static Shift FindShift(ServerState st, JToken b)
        {
            var id = Get<int>(b, "ScheduleID");
            return st.Shifts.FirstOrDefault(s => s.ScheduleID == id);
        }

        static Message FindMessage(ServerState st, Employee me, JToken b)
        {
            var id = Get<int>(b, "MessageID");
            return MyMessages(st, me).FirstOrDefault(m => m.MessageID == id);
        }

        static bool MarkRead(ServerState st, Employee me, IEnumerable<JToken> items)
        {
            var found = items.Select(i => FindMessage(st, me, i)).Where(m => m != null).ToList();
            found.ForEach(m => m.New = "N");
            return found.Count > 0;
        }

        static Message AddMessage(ServerState st, short unitID, int toEmployeeID, int fromSSN, string senderName, string subject, string body)
        {
            var m = new Message
            {
                MessageID = st.Messages.Select(x => x.MessageID).DefaultIfEmpty().Max() + 1, UnitID = unitID, EmployeeID = toEmployeeID,
                FromSSN = fromSSN, SenderName = senderName, MsgSubject = subject, MsgBody = body, New = "Y", SentAt = Now()
            };
            st.Messages.Add(m);
            return m;
        }

        static ChatUser ChatCaller(HttpContext c, ServerState st)
        {
            var auth = c.Request.Headers.Authorization.ToString();
            var user = auth.StartsWith("Basic ") ? ChatUserOf(st, auth.Substring(6).Trim()) : null;
            return user?.userId == c.Request.Headers["Of-User-Id"].ToString() ? user : null;
        }

        // ---- Rows as the app's models name them ----

        static Dictionary<string, object> Who(ServerState st, Employee e, Unit u, int employeeID) => new Dictionary<string, object>
        {
            ["CompanyID"] = e == null ? (short)0 : st.Company.CompanyID, ["UnitID"] = u.UnitID, ["UnitName"] = u.UnitName, ["EmployeeID"] = employeeID,
            ["EmployeeName"] = e?.Name ?? "Unassigned", ["CellPhone"] = e?.Phone ?? "",
            ["AllowChat"] = u.AllowChat, ["DisableViewOtherSchedules"] = u.DisableViewOtherSchedules, ["DisableRequestToWork"] = u.DisableRequestToWork, ["DisableShiftTrade"] = u.DisableShiftTrade
        };

        static Dictionary<string, object> Row(ServerState st, Shift s)
        {
            var r = Who(st, st.Employee(s.UnitID, s.EmployeeID), st.Unit(s.UnitID), s.EmployeeID);
            r["ScheduleID"] = s.ScheduleID;
            r["JobID"] = s.Off ? 0 : s.JobID;
            r["JobName"] = s.Off ? "OFF" : st.Job(s.JobID)?.JobName;
            r["BusinessDate"] = s.Date;
            r["StartTime"] = s.Off ? s.Date : s.StartTime;
            r["EndTime"] = s.Off ? s.Date : s.EndTime;
            r["IsWorking"] = !s.Off;
            r["ShiftStatus"] = s.Posted ? "Posted" : "";
            r["Comments"] = s.Comments ?? "";
            var n = s.Breaks.Count;
            r["NumberOfBreaks"] = n;
            r["BreakDetail"] = n == 0 ? "" : $"{n} break{(n > 1 ? "s" : "")}: " + string.Join(", ", s.Breaks.Select(b => b.Length + " min" + (b.IsPaid ? " paid" : "")));
            r["ShowMoreDetails"] = n > 0;
            for (var i = 0; i < 5; i++)
            {
                var b = i < n ? s.Breaks[i] : null;
                var start = b == null ? DateTime.MinValue : s.Date + TimeSpan.Parse(b.Start);
                if (b != null && start < s.StartTime)
                    start = start.AddDays(1);
                r[$"Break{i + 1}Length"] = b?.Length ?? 0;
                r[$"Break{i + 1}StartMinute"] = start;
                r[$"Break{i + 1}EndMinute"] = b == null ? DateTime.MinValue : start.AddMinutes(b.Length);
                r[$"Break{i + 1}IsPaid"] = b?.IsPaid ?? false;
            }
            return r;
        }

        // Time off as schedule rows: one per day, JobID -99.
        static IEnumerable<Dictionary<string, object>> OffRows(ServerState st, RequestOff q)
        {
            for (var d = q.FromDate; d <= q.ToDate; d = d.AddDays(1))
            {
                var r = Who(st, st.Employee(q.UnitID, q.EmployeeID), st.Unit(q.UnitID), q.EmployeeID);
                var allDay = q.TimeMode != "Specific Time";
                r["ScheduleID"] = 0;
                r["JobID"] = -99;
                r["JobName"] = "Request Off";
                r["BusinessDate"] = d;
                r["StartTime"] = allDay ? d : d + TimeSpan.Parse(q.FromTime);
                r["EndTime"] = allDay ? d.AddDays(1).AddMinutes(-1) : d + TimeSpan.Parse(q.ToTime);
                r["IsWorking"] = true;
                r["ShiftStatus"] = q.Status;
                r["Comments"] = q.Reason ?? "";
                r["NumberOfBreaks"] = 0;
                r["BreakDetail"] = "";
                yield return r;
            }
        }

        static List<Dictionary<string, object>> Order(IEnumerable<Dictionary<string, object>> rows) =>
            rows.OrderBy(r => (DateTime)r["BusinessDate"]).ThenBy(r => (DateTime)r["StartTime"]).ToList();

        static Dictionary<string, object> Msg(ServerState st, Message m) => new Dictionary<string, object>
        {
            ["MessageID"] = m.MessageID, ["CompanyID"] = st.Company.CompanyID, ["UnitID"] = m.UnitID, ["FromSSN"] = m.FromSSN, ["SenderName"] = m.SenderName,
            ["MsgSubject"] = m.MsgSubject, ["MsgBody"] = m.MsgBody, ["SentDate"] = m.SentAt.Date, ["SentTime"] = m.SentAt, ["New"] = m.New, ["Status"] = m.Status ?? ""
        };

        // The employee's current availability, or the pending change request.
        static List<Dictionary<string, object>> AvailRows(ServerState st, short unitID, int employeeID, bool pending)
        {
            var a = st.Availability.FirstOrDefault(x => x.UnitID == unitID && x.EmployeeID == employeeID && x.Pending == pending);
            if (a == null)
                return new List<Dictionary<string, object>>();
            var e = st.Employee(a.UnitID, a.EmployeeID);
            return a.Rows.Select(r =>
            {
                TimeSpan start = TimeSpan.Parse(r.Start), end = TimeSpan.Parse(r.End);
                var row = new Dictionary<string, object>
                {
                    ["CompanyID"] = st.Company.CompanyID, ["UnitID"] = a.UnitID, ["EmployeeID"] = a.EmployeeID, ["FirstName"] = e?.FirstName, ["LastName"] = e?.LastName,
                    ["DOW"] = r.DOW, ["Available"] = r.Available, ["StartHour"] = start.Hours, ["StartMinute"] = start.Minutes, ["EndHour"] = end.Hours, ["EndMinute"] = end.Minutes,
                    ["Comments"] = r.Comments ?? "", ["FirstHourOfBusinessDay"] = st.Company.FirstHourOfDay,
                    ["SelectedIndex"] = r.SelectedIndex >= 0 ? r.SelectedIndex : (r.Available == "Y" ? 0 : 2) + (start == end ? 1 : 0)
                };
                if (a.Pending)
                    row["ProcessedOn"] = a.ProcessedOn.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
                return row;
            }).ToList();
        }
    }
}

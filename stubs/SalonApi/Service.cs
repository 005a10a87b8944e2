// The service's part of the SalonApi stand-in: routes of the salon's web service, Instagram's feed,
// the portfolio listing and Sentry's ingest, each answer computed from data.json and the state kept
// in memory (customers, appointments, validation codes, outbox, Sentry events).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace SalonApi
{
    public static partial class Server
    {
        public static JsonObject Data { get; private set; }
        public static List<JsonObject> Appointments { get; } = new List<JsonObject>();
        public static List<JsonNode> SentryEvents { get; } = new List<JsonNode>();
        /// <summary>Every request as "METHOD path?query", in order.</summary>
        public static List<string> Requests { get; } = new List<string>();
        /// <summary>SMS and e-mail that the service sent, as "to: text".</summary>
        public static List<string> Outbox { get; } = new List<string>();
        public static Action<string> Sent { get; set; } = _ => { };
        /// <summary>Off while the service is down for maintenance: every call to it gets 503.</summary>
        public static bool Available { get; set; } = true;

        static readonly Dictionary<string, (string Telephone, string Code)> Codes = new Dictionary<string, (string, string)>();
        static readonly Random Random = new Random();

        static void Load() => Data = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

        static JsonArray Array(string name) => (JsonArray)Data[name];
        static IEnumerable<JsonObject> Items(string name) => Array(name).Cast<JsonObject>();
        static string Text(JsonNode node, string name) => node?[name]?.GetValue<string>();
        static string Iso(DateTime time) => time.ToString("yyyyMMdd'T'HHmmss") + "+0000";
        static DateTime FromIso(string iso) => DateTime.ParseExact(iso.Substring(0, 15), "yyyyMMdd'T'HHmmss", null);

        static void Send(string to, string text)
        {
            lock (Outbox) Outbox.Add($"{to}: {text}");
            Sent($"OUTBOX {to}: {text}");
        }

        static (int, string) Json(JsonNode node) => (200, node.ToJsonString());
        static (int, string) Found(IEnumerable<JsonNode> nodes) => nodes.Any() ? Json(new JsonArray(nodes.Select(n => n.DeepClone()).ToArray())) : (204, null);
        static (int, string) Result(string error) => Json(new JsonObject { ["IsError"] = error != null, ["ErrorMessage"] = error });

        static (int, string) Answer(string method, Uri uri, string authorization, string body)
        {
            lock (Data)
            {
                Requests.Add($"{method} {uri.PathAndQuery}");
                var path = uri.AbsolutePath.Trim('/').Split('/');
                var query = HttpUtility.ParseQueryString(uri.Query);
                // Sentry reads an optional length from each item header, so a payload may span
                // several lines. This stub instead pairs the lines two by two and keeps only items
                // of type event. Sentry checks the project key and answers with the envelope's
                // event id. This stub checks no key and answers a new random id.
                if (path.Length == 3 && path[0] == "api" && path[2] == "envelope")
                {
                    // An envelope: a header line, then each item's header line and its payload.
                    var lines = body.Split('\n');
                    for (int i = 1; i + 1 < lines.Length; i += 2)
                        if (Text(JsonNode.Parse(lines[i]), "type") == "event") SentryEvents.Add(JsonNode.Parse(lines[i + 1]));
                    return Json(new JsonObject { ["id"] = Guid.NewGuid().ToString("N") });
                }
                if (uri.AbsolutePath.StartsWith("/Content/app/portfolio"))
                    return (200, "<html><body>" + string.Concat(Array("Portfolio").Select(f => $"<a href=\"/Content/app/portfolio/{f}\">{f}</a><br>")) + "</body></html>");
                // Instagram's Graph API returns the media fields asked for and a JSON error object
                // for a bad token. This stub ignores the user in the path and the fields
                // parameter, returns the whole stored feed, and answers a bad token with plain
                // text.
                if (path.Length == 3 && path[2] == "media")
                    return query["access_token"] == Text(Data, "InstagramToken") ? Json(Data["Instagram"]) : (400, "Invalid OAuth access token");

                if (!Available) return (503, "Service Unavailable");
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Text(Data, "Authentication")));
                if (authorization != expected) return (400, "Authorization has been denied for this request.");
                if (path.Length == 2 && path[0] == "zipcode" && path[1] == "FetchAddress")
                {
                    var zip = Items("ZipCodes").FirstOrDefault(z => Text(z, "Zip") == query["zipCode"]?.ToUpper());
                    return zip == null || string.IsNullOrEmpty(query["houseNumberFull"]) ? (204, null) : Json(new JsonObject { ["Address"] = Text(zip, "Address"), ["City"] = Text(zip, "City") });
                }
                var tokens = Items("Branches").Select(b => Text(b, "Token")).Append(Text(Data, "Token"));
                if (path.Length != 3 || !tokens.Contains(path[1])) return (400, "Unknown license.");
                try
                {
                    return Route(path, query, body.Length > 0 ? JsonNode.Parse(body) : null);
                }
                catch (Exception exception)
                {
                    return (500, exception.Message);
                }
            }
        }

        static (int, string) Route(string[] path, System.Collections.Specialized.NameValueCollection query, JsonNode post)
        {
            var token = path[1];
            switch (path[0] + "/" + path[2])
            {
                case "customer/Login":
                    var login = Items("Customers").FirstOrDefault(c => string.Equals(Text(c, "Email"), Text(post, "UserName"), StringComparison.OrdinalIgnoreCase) && Text(c, "Password") == Text(post, "Password"));
                    return login == null ? (204, null) : Json(Public(login));
                case "customer/Search":
                    return Found(Items("Customers").Where(c => string.Equals(Text(c, "Email"), query["email"], StringComparison.OrdinalIgnoreCase)).Select(Public));
                case "customer/ResetPassword":
                    var reset = Customer(Text(post, "CustomerId"));
                    if (reset == null) return Result("Unknown customer.");
                    Send(Text(reset, "Email"), "Klik op de link in deze e-mail om een nieuw wachtwoord in te stellen.");
                    return Result(null);
                case "customer/Create":
                    return Create((JsonObject)post["customer"].DeepClone());
                case "customer/FetchCountries":
                    return Json(Data["Countries"]);
                case "customer/FetchCardInformation":
                    var card = Customer(query["idCustomer"])?["CardInformation"];
                    return card == null ? (204, null) : Json(card.DeepClone());
                case "customer/FetchFamilyMembers":
                    return Found(Items("Customers").Where(c => Text(c, "FamilyOf") == query["idCustomer"]).Select(Public));
                case "shortmessage/RequestValidationCode":
                    var guid = Guid.NewGuid().ToString();
                    Codes[guid] = (query["telephone"], Random.Next(100000, 1000000).ToString());
                    Send(query["telephone"], $"Uw verificatiecode is {Codes[guid].Code}");
                    return Json(JsonValue.Create(guid));
                case "shortmessage/RequestValidationCodeRetry":
                    if (!Codes.TryGetValue(query["guid"] ?? "", out var sent)) return (204, null);
                    Send(sent.Telephone, $"Uw verificatiecode is {sent.Code}");
                    return Json(JsonValue.Create(true));
                case "shortmessage/IsCodeValid":
                    return (200, (Codes.TryGetValue(query["guid"] ?? "", out var check) && check.Code == query["validationCode"]) ? "true" : "false");
                case "appointment/FetchSettings":
                    return Json(Data["Settings"]);
                case "appointment/FetchBranches":
                    return Json(Data["Branches"]);
                case "appointment/FetchTreatments":
                    return Json(Data["Treatments"]);
                case "appointment/FetchEmployees":
                    var last = Text(Customer(query["idCustomer"]), "LastEmployee");
                    return Found(Items("Employees").Select(e => new JsonObject
                    {
                        ["Id"] = Text(e, "Id"), ["FirstName"] = Text(e, "FirstName"), ["Remark"] = Text(e, "Remark"), ["Sequence"] = e["Sequence"].DeepClone(),
                        ["PictureUrl"] = Text(e, "PictureUrl"), ["DateFurloughUntill"] = Text(e, "DateFurloughUntill"), ["DidLastVisit"] = Text(e, "Id") == last
                    }));
                case "appointment/FetchAvailabilitiesMonth":
                    var month = new DateTime(int.Parse(query["year"]), int.Parse(query["month"]), 1);
                    return Found(Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(d => month.AddDays(d))
                        .Select(day => Availability(day, Slots(day, Minutes(query)), query["idEmployee"], Minutes(query), true)).Where(a => a != null));
                case "appointment/FetchAvailabilitiesDay":
                    var date = FromIso(query["date"]).Date;
                    return Found(Slots(date, Minutes(query)).GroupBy(s => s.Start).Select(g => Availability(g.Key, g, query["idEmployee"], Minutes(query), false)));
                case "appointment/CreateAppointment":
                    return Book(query, token);
            }
            return (404, null);
        }

        static JsonObject Customer(string id) => Items("Customers").FirstOrDefault(c => Text(c, "Id") == id);

        static JsonObject Public(JsonObject customer)
        {
            var copy = (JsonObject)customer.DeepClone();
            copy.Remove("Password");
            return copy;
        }

        static (int, string) Create(JsonObject customer)
        {
            string Field(string name) => Text(customer, name)?.Trim();
            foreach (var required in new[] { "FirstName", "LastName", "Password", "Zip" })
                if (string.IsNullOrEmpty(Field(required))) return (400, $"Required: {required}");
            if (!"MFO".Contains(Field("IndicatorGender") ?? "?") || Field("IndicatorGender").Length != 1) return (400, "Bad request: IndicatorGender");
            var email = Field("Email") ?? "";
            if (!email.Contains("@") || Items("Customers").Any(c => string.Equals(Text(c, "Email"), email, StringComparison.OrdinalIgnoreCase)))
                return (400, "Bad request: Email");
            if ((Field("TelephoneMobile") ?? "").Count(char.IsDigit) < 10) return (400, "Bad request: TelephoneMobile");
            if (Items("Customers").Any(c => Text(c, "Zip") == Field("Zip") && Text(c, "HouseNumber") == Field("HouseNumber") && Text(c, "LastName") == Field("LastName")))
                return (400, "Bad request: customer already known");
            customer["Id"] = Guid.NewGuid().ToString();
            customer["Age"] = -1;
            Array("Customers").Add(customer);
            return Json(Public(customer));
        }

        static int Minutes(System.Collections.Specialized.NameValueCollection query)
        {
            var ids = (query["idTreatment"] ?? query["treatments"] ?? "").Split(',');
            return Items("Treatments").Where(t => ids.Contains(Text(t, "Id"))).Sum(t => (int)t["Minutes"]);
        }

        /// <summary>Every free start on that day for every stylist: within opening hours, not on a day off or furlough, not booked, not past.</summary>
        static List<(DateTime Start, string Employee)> Slots(DateTime day, int minutes)
        {
            var slots = new List<(DateTime, string)>();
            var hours = Data["OpeningHours"][day.DayOfWeek.ToString()];
            if (hours == null || minutes == 0) return slots;
            foreach (var employee in Items("Employees").Where(e => Text(e, "Id") != Guid.Empty.ToString()))
            {
                var id = Text(employee, "Id");
                if (employee["DaysOff"]?.AsArray().Any(d => d.GetValue<string>() == day.DayOfWeek.ToString()) == true) continue;
                if (Text(employee, "DateFurloughUntill") is string furlough && FromIso(furlough) > day) continue;
                for (var start = day.AddHours((int)hours[0]); start.AddMinutes(minutes) <= day.AddHours((int)hours[1]); start = start.AddMinutes((int)Data["SlotMinutes"]))
                    if (start > DateTime.UtcNow && !Booked(id, start, minutes)) slots.Add((start, id));
            }
            return slots;
        }

        static bool Booked(string employee, DateTime start, int minutes) => Appointments.Any(a =>
            Text(a, "IdEmployee") == employee && FromIso(Text(a, "DateTime")) < start.AddMinutes(minutes) && start < FromIso(Text(a, "DateTime")).AddMinutes((int)a["Duration"]));

        /// <summary>
        /// The chosen stylist when free, else no stylist named; without a choice a time names the first
        /// free stylist and a day none. Null when nobody is free.
        /// </summary>
        static JsonObject Availability(DateTime time, IEnumerable<(DateTime Start, string Employee)> slots, string chosen, int minutes, bool wholeDay)
        {
            var free = slots.Select(s => s.Employee).ToList();
            if (free.Count == 0) return null;
            var employee = chosen != null ? (free.Contains(chosen) ? chosen : null) : (wholeDay ? null : free[0]);
            return new JsonObject { ["DateTime"] = Iso(time), ["IdEmployee"] = employee, ["Duration"] = minutes };
        }

        static (int, string) Book(System.Collections.Specialized.NameValueCollection query, string token)
        {
            var start = FromIso(query["dateTime"]);
            var minutes = Minutes(query);
            var employee = query["idEmployee"] ?? Slots(start.Date, minutes).FirstOrDefault(s => s.Start == start).Employee;
            if (minutes == 0 || employee == null || !Slots(start.Date, minutes).Contains((start, employee)))
                return Result("Het tijdstip is niet meer beschikbaar.");
            var customer = Customer(query["idCustomer"]);
            var email = query["email"] ?? Text(customer, "Email");
            Appointments.Add(new JsonObject
            {
                ["DateTime"] = Iso(start), ["Duration"] = minutes, ["IdEmployee"] = employee, ["Token"] = token, ["IdCustomer"] = query["idCustomer"],
                ["CustomerName"] = query["customerName"] ?? Text(customer, "FirstName"), ["Email"] = email, ["Telephone"] = query["telephone"], ["Remark"] = query["remark"]
            });
            if (email != null) Send(email, $"Uw afspraak op {start:dd-MM-yyyy HH:mm} is bevestigd.");
            return Result(null);
        }
    }
}

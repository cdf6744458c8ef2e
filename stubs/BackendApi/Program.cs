// Stand-in for the travel backend REST API that the tour-guide app calls (src/RestWebService/RestWebApiService.cs):
// every endpoint of RestWebApiService, answering in the shapes and error conventions the app parses, over the
// in-memory data of Store. Settings: --urls (default http://127.0.0.1:5080), --DataFile (default data.json beside
// the program), --Today (yyyy-MM-dd, default the current day; the data's day offsets count from it).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BackendApi;

BackendServer.Create(args).Run();

namespace BackendApi
{
    /// <summary>What a handler gets: the JSON body, the route values and the contact of the bearer token.</summary>
    public class Req
    {
        public JsonNode Body; public HttpContext Ctx; public int? Who;
        public string R(string k) => Ctx.Request.RouteValues[k]?.ToString();
        public int RI(string k) => int.TryParse(R(k), out int v) ? v : throw new Refused("bad " + k + " '" + R(k) + "'");
        public string S(string k) => BackendServer.Str(Body, k);
        public int? I(string k) => BackendServer.Int(Body, k);
        public int Need(string k) => I(k) ?? throw new Refused("missing " + k);
    }

    /// <summary>An answer written as it is (a bare JSON number or string), not as plain text.</summary>
    public record Raw(string Json);

    public static class BackendServer
    {
        public const string SecretKey = "YOUR_JWT_SECRET_KEY";
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { IncludeFields = true, PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            string file = builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var today = builder.Configuration["Today"] is string t ? DateTime.ParseExact(t, "yyyy-MM-dd", Inv) : DateTime.Today;
            var store = new Store(Path.GetFullPath(file), today);
            Console.WriteLine("BackendApi: data " + Path.GetFullPath(file) + ", today " + store.Today.ToString("yyyy-MM-dd", Inv));
            var app = builder.Build();
            Map(app, store);
            return app;
        }

        // ---- JSON helpers --------------------------------------------------------------------------------------
        public static string Str(JsonNode n, string k)
        {
            var v = n is JsonObject o ? o[k] : null;
            if (v == null) return null;
            return v is JsonValue jv && jv.TryGetValue(out string s) ? s : v.ToJsonString();
        }
        public static int? Int(JsonNode n, string k) => int.TryParse(Str(n, k), NumberStyles.Integer, Inv, out int v) ? v : null;
        public static decimal Dec(JsonNode n, string k) => decimal.TryParse(Str(n, k), NumberStyles.Float, Inv, out decimal v) ? v : 0;
        public static DateTime Day(string s) =>
            DateTime.TryParseExact(s, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-ddTHH:mm:ssK" }, Inv, DateTimeStyles.None, out DateTime d)
                ? d : throw new Refused("bad date '" + s + "'");

        // ---- HS256 token with claim nameid, the one the app verifies with SecretKey -------------------------------
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] UnB64(string s) { s = s.Replace('-', '+').Replace('_', '/'); return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4)); }
        static byte[] Sign(string text) => HMACSHA256.HashData(Encoding.UTF8.GetBytes(SecretKey), Encoding.UTF8.GetBytes(text));

        public static string Token(Contact c)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string head = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
            string body = B64(JsonSerializer.SerializeToUtf8Bytes(new { nameid = c.IDContact.ToString(Inv), unique_name = c.UserName, iat = now, exp = now + 12 * 3600 }));
            return head + "." + body + "." + B64(Sign(head + "." + body));
        }

        /// <summary>The contact id of a well-signed, unexpired token, else null.</summary>
        public static int? ContactOfToken(string token)
        {
            try
            {
                var p = token.Split('.');
                if (p.Length != 3 || !CryptographicOperations.FixedTimeEquals(Sign(p[0] + "." + p[1]), UnB64(p[2]))) return null;
                var claims = JsonNode.Parse(UnB64(p[1]));
                if (Int(claims, "exp") is int exp && exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
                return Int(claims, "nameid");
            }
            catch (FormatException) { return null; }
            catch (JsonException) { return null; }
        }

        // ---- Request handling: one lock over the store; a refused rule answers {"Message": ...} -----------------
        static async Task Handle(HttpContext ctx, Store store, Func<Req, object> handler)
        {
            var req = new Req { Ctx = ctx };
            string auth = ctx.Request.Headers.Authorization.ToString();
            if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) req.Who = ContactOfToken(auth.Substring(7).Trim().Trim('"'));
            object result; int status = 200;
            try
            {
                string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text)) req.Body = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
                lock (store.Gate) result = handler(req);
            }
            catch (Refused e)
            {
                // Most pages of the app only show an error whose text holds "exception"; the meal-voucher pages
                // show a text holding "contact with an administrator" as it comes, so that one comes as plain text.
                status = 400;
                if (e.Message.Contains("contact with an administrator")) result = e.Message;
                else result = new { Message = e.Message.StartsWith("Incorrect") || e.Message.StartsWith("Please") ? e.Message : "Exception: " + e.Message };
            }
            catch (JsonException e) { status = 400; result = new { Message = "Exception: bad JSON body: " + e.Message }; }
            catch (Exception e) { status = 500; result = new { Message = "Exception: " + e.Message }; Console.WriteLine("BackendApi: " + ctx.Request.Path + ": " + e); }
            if (result is string s) { ctx.Response.StatusCode = status; ctx.Response.ContentType = "text/plain; charset=utf-8"; await ctx.Response.WriteAsync(s); return; }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(result is Raw r ? r.Json : JsonSerializer.Serialize(result, Out));
        }

        static void Map(WebApplication app, Store st)
        {
            void Get(string path, Func<Req, object> h) => app.MapGet(path, ctx => Handle(ctx, st, h));
            void Post(string path, Func<Req, object> h) => app.MapPost(path, ctx => Handle(ctx, st, h));
            var d = st.D;

            // ---- system, login, contact -----------------------------------------------------------------------
            Post("/api/system/getConfiguration", r =>
            {
                // A part a version leaves out counts as 0, so "1.0" is "1.0.0".
                static Version V(string s) => Version.TryParse(s != null && !s.Contains('.') ? s + ".0" : s, out var v) ? new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0)) : null;
                var local = V(r.S("appLocalVersion"));
                if (local == null || local < V(d.MinAppVersion))
                    return "A new version (" + d.MinAppVersion + ") of the app is available: please upgrade the installed version " + (r.S("appLocalVersion") ?? "") + ".";
                return "OK";
            });

            Post("/api/authorize/authenticate", r =>
            {
                string user = r.S("userName")?.Trim(), pass = r.S("password");
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass)) throw new Refused("Please do not leave empty fields.");
                var c = d.Contacts.FirstOrDefault(x => string.Equals(x.UserName, user, StringComparison.OrdinalIgnoreCase)) ?? throw new Refused("Incorrect username.");
                if (c.Password != pass) throw new Refused("Incorrect password.");
                return new { Token = Token(c), Contact = ContactJson(c) };
            });

            // The app sends its terms acceptance as a GET on the base address itself, without the contact id.
            Get("/", r =>
            {
                var c = r.Who is int id ? st.Contact(id) : null;
                if (c == null) return "Travel backend stand-in is running.";
                c.AcceptedTerms = true;
                return "Terms accepted by " + c.FullName + ".";
            });

            Get("/api/contact/id/{id}", r =>
            {
                var c = st.Contact(r.RI("id")) ?? throw new Refused("contact " + r.R("id") + " not found");
                var j = JsonSerializer.SerializeToNode(ContactJson(c), Out).AsObject();
                j["Roles"] = new JsonArray(c.Roles.Select(x => (JsonNode)new JsonObject { ["rolType"] = x }).ToArray());
                return j;
            });

            Post("/api/email/logExceptionEmail", r =>
            {
                string report = "[" + Store.Now().ToString("s", Inv) + "] " + r.S("subject") + " from contact " + r.S("idContact") + " (" + r.S("nickName") + ")\n" + r.S("body");
                st.ErrorReports.Add(report);
                Console.WriteLine("BackendApi error report: " + report);
                return "Logged.";
            });

            // ---- guests and optionals ----------------------------------------------------------------------------
            Post("/api/guest/getDepartureGuest", r =>
            {
                int who = r.I("idContact") ?? r.Who ?? 0; var day = Day(r.S("date"));
                return d.Departures.Where(x => x.Start <= day && day <= x.End)
                    .SelectMany(x => st.BookingsOf(x).Select(b => (Dep: x, B: b))).OrderBy(x => x.B.ID_Reference)
                    .SelectMany(x => x.B.Guests.Select(g => new { IdReference = x.B.ID_Reference, g.FirstName, g.LastName, x.Dep.Code, g.Age, MyReference = x.Dep.IDGuide == who }))
                    .ToList();
            });

            Get("/api/optional/getReferenceOptionals/{id}", r =>
            {
                var b = st.BookingOf(r.RI("id")); var dep = st.Departure(b.ID_Departure);
                return dep.Products.SelectMany(dp => b.Guests.Select(g =>
                {
                    var p = st.Product(dp.ID_Product);
                    return new
                    {
                        IdProduct = p.ID_Product, ShortDescription = p.Short_Description, IdProductType = p.ID_Product_Type, g.RoomNumber,
                        FullName = g.LastName + ", " + g.FirstName, idGuest = g.ID_Guest, g.Age, Service_Date = dep.Start.AddDays(dp.Day_From),
                        dp.Day_From, Selected = st.Selected(b, p.ID_Product, g.ID_Guest) ? 1 : 0
                    };
                })).ToList();
            });

            Post("/api/optional/GetOptionalsPrices", r =>
            {
                var rows = new List<object>();
                foreach (var n in r.Body as JsonArray ?? new JsonArray())
                {
                    int idProduct = Int(n, "idProduct") ?? 0, idGuest = Int(n, "idGuest") ?? 0, age = Int(n, "age") ?? 99, currency = Int(n, "idCurrency") ?? 124;
                    var p = st.PriceOf(idProduct, currency, age);
                    if (p == null) continue; // a line without a catalogue price is left out
                    rows.Add(new { idProduct, idGuest, serviceDate = Day(Str(n, "serviceDate")), age, guideCommission = p.GuideCommission, driverCommission = p.DriverCommission,
                                   price = p.Price, finalPrice = p.Price + p.GuideCommission + p.DriverCommission });
                }
                return rows;
            });

            Post("/api/reference/SearchExchangeRate", r => new Raw(st.RateOf(r.Need("idCurrencyFrom"), r.Need("idCurrencyTo")).ToString(Inv)));

            Post("/api/reference/CreatePendingReference", r =>
            {
                int who = ParseOr(r.S("idStaff"), r.I("idContact") ?? r.Who ?? 0);
                var s = st.NewSale(r.Need("idReferenceParent"), who, r.I("idSaleCurrency") ?? 124, r.I("idSaleType") ?? 2, r.I("idGuest"), Lines(r.Body?["lOptionals"]));
                return new Raw(s.ID_Reference.ToString(Inv));
            });

            Post("/api/reference/MakeSale", r =>
            {
                int who = ParseOr(r.S("idStaff"), r.I("idContact") ?? r.Who ?? 0);
                Sale s;
                if (int.TryParse(r.S("idReference"), out int idRef))
                {
                    s = st.SaleOf(idRef);
                    if (s.Status == 99 || s.PaymentType != null) throw new Refused("reference " + idRef + " is not pending payment");
                    if (r.I("idGuest") is int g && g > 0) s.PayerGuest = g;
                }
                else s = st.NewSale(r.Need("idReferenceParent"), who, r.I("idSaleCurrency") ?? 124, r.I("idSaleType") ?? 2, r.I("idGuest"), Lines(r.Body?["lOptionals"]));
                try { st.Pay(s, r.I("idActivityPaymentType") ?? 1, r.S("creditCardType"), r.I("idCountry"), r.S("email"), r.S("address"), r.S("city"), r.S("postalCode")); }
                catch (Refused) { if (idRef == 0) st.Sales.Remove(s); throw; }
                return new Raw(s.ID_Reference.ToString(Inv));
            });

            Post("/api/reference/referencesSearchDT", r =>
            {
                var list = Search(st, r, paid: false);
                return new { Error = (object)null, DtReferences = list.Select(s => RefRow(st, s)).ToList(), DtGuideOptionals = list.SelectMany(s => s.Services.Select(v => SvcRow(st, s, v))).ToList() };
            });

            Post("/api/optional/referencesSearch", r => Search(st, r, paid: true).SelectMany(s => s.Services.Select(v => SoldRow(st, s, v))).ToList());

            Post("/api/optional/sendGuideSales", r =>
            {
                var c = st.Contact(int.TryParse(r.S("idGuide"), out int g) ? g : r.Who ?? 0) ?? throw new Refused("guide " + r.S("idGuide") + " not found");
                var rows = Search(st, r, paid: true).SelectMany(s => s.Services.Select(v => (s, v))).ToList();
                var text = new StringBuilder("Optionals sold by " + c.FullName + " from " + r.S("startDate") + " to " + r.S("endDate") + "\n");
                foreach (var (s, v) in rows)
                    text.Append(s.ID_Reference + "  " + st.Product(v.ID_Product).Short_Description + "  " + GuestName(st, v.ID_Guest) + "  " + Store.Money(v.Price) + "+("
                                + Store.Money(v.Guide) + ") " + st.CurrencyShort(s.Currency) + "  " + PayDesc(s.PaymentType) + "\n");
                Mail(st, c.Email, "Guide sales report", text.ToString());
                return "Sales report with " + rows.Count + " lines sent to " + c.Email + ".";
            });

            Post("/api/reference/cancelReference", r =>
            {
                var s = st.SaleOf(r.Need("idReference"));
                if (s.Status == 99) throw new Refused("reference " + s.ID_Reference + " is already canceled");
                decimal fee = Math.Round(st.Total(s) * d.CancellationFeePercent / 100m, 2);
                if (r.I("preCancel") == 1) return new Raw(JsonSerializer.Serialize(Store.Money(fee)));
                s.Status = 99; s.CancelFee = fee; s.Updated = Store.Now();
                return "Reference " + s.ID_Reference + " canceled with a fee of " + Store.Money(fee) + " " + st.CurrencyShort(s.Currency) + ".";
            });

            Get("/api/reference/getCountries", r => d.Countries);
            Get("/api/reference/getCreditCardTypes", r => d.CardTypes);

            Get("/api/reference/getReference/{id}", r =>
            {
                int id = r.RI("id");
                var s = st.Sales.FirstOrDefault(x => x.ID_Reference == id);
                var b = st.BookingOf(s?.ID_Reference_Parent ?? id); var dep = st.Departure(b.ID_Departure);
                int? country = s?.IdCountry ?? b.IDCountry; int currency = s?.Currency ?? 124;
                return new
                {
                    IDReference = id, IDReferenceParent = s?.ID_Reference_Parent, Code = dep.Code, IDReferenceStatus = s?.Status ?? 3, IDCurrency = currency, CurrencyShort = st.CurrencyShort(currency),
                    IDCountry = country, CountryDesc = st.CountryDesc(country), FirstServiceDate = s?.Services.Min(v => v.ServiceDate) ?? dep.Start, Guests = b.Guests.Count
                };
            });

            // ---- never called by the app's pages: kept working for the service's other callers -------------------
            Post("/api/optional/insertReference", r =>
            {
                var b = st.BookingOf(r.Need("idReference"));
                int currency = r.I("idCurrency") ?? 124; st.CurrencyShort(currency);
                var s = new Sale { ID_Reference = st.NextReferenceId(), ID_Reference_Parent = b.ID_Reference, CreatedBy = r.I("idContact") ?? r.Who ?? 0, Currency = currency,
                                   SaleType = r.I("idSaleType") ?? 2, Status = 1, Name = r.S("name") ?? "", ClientId = r.I("idClient") ?? 0, Created = Store.Now(), Updated = Store.Now() };
                st.Sales.Add(s);
                return new Raw(s.ID_Reference.ToString(Inv));
            });

            Post("/api/optional/insertService", r =>
            {
                var s = st.SaleOf(r.Need("idReference"));
                if (s.Status == 99) throw new Refused("reference " + s.ID_Reference + " is canceled");
                var (b, g) = st.GuestOf(r.Need("idGuest"));
                if (b?.ID_Reference != s.ID_Reference_Parent) throw new Refused("guest " + r.S("idGuest") + " is not in booking " + s.ID_Reference_Parent);
                int age = r.I("age") ?? g.Age;
                var p = st.PriceOf(r.Need("idProduct"), s.Currency, age) ?? throw new Refused("no_price: product " + r.S("idProduct") + " does not have the quotation type by age " + age);
                s.PayerGuest ??= g.ID_Guest;
                s.Services.Add(new Service { ID_Product = r.Need("idProduct"), ID_Guest = g.ID_Guest, Age = age, ServiceDate = Day(r.S("serviceDate")).Date, Price = p.Price, Guide = p.GuideCommission, Driver = p.DriverCommission });
                s.Updated = Store.Now();
                return "Service added to reference " + s.ID_Reference + ".";
            });

            Post("/api/reference/confirmReference", r =>
            {
                var s = st.SaleOf(r.Need("idReference"));
                if (s.Status == 99) throw new Refused("reference " + s.ID_Reference + " is canceled");
                if (s.Services.Count == 0) throw new Refused("reference " + s.ID_Reference + " has no services");
                if (!string.IsNullOrEmpty(r.S("nameClient"))) s.Name = r.S("nameClient");
                if (r.S("isRelease") != "1" && r.I("idPaymentType") is int pay)
                    st.Pay(s, pay, r.S("creditCardType"), r.I("idCountry"), r.S("email"), r.S("address"), r.S("city"), r.S("postalCode"));
                s.Status = 3; s.LockedBy = null; s.Updated = Store.Now();
                return "Reference " + s.ID_Reference + " confirmed.";
            });

            Get("/api/reference/updateReference/{idContact}/{idReference}", r =>
            {
                var s = st.SaleOf(r.RI("idReference")); int c = r.RI("idContact");
                if (s.LockedBy is int other && other != c) throw new Refused("reference " + s.ID_Reference + " is being modified by contact " + other);
                s.LockedBy = c; s.Updated = Store.Now();
                return "Reference " + s.ID_Reference + " locked for modification by contact " + c + ".";
            });

            Get("/api/reference/getServices/{idReference}", r => { var s = st.SaleOf(r.RI("idReference")); return s.Services.Select(v => SvcRow(st, s, v)).ToList(); });

            Post("/api/reference/changeCurrencyReference", r =>
            {
                var s = st.SaleOf(r.Need("idReference")); int from = r.Need("idCurrencyFrom"), to = r.Need("idCurrencyTo");
                if (s.Currency != from) throw new Refused("reference " + s.ID_Reference + " is not in currency " + from);
                decimal rate = st.RateOf(from, to); st.CurrencyShort(to);
                foreach (var v in s.Services) { v.Price = Math.Ceiling(v.Price * rate); v.Guide = Math.Ceiling(v.Guide * rate); v.Driver = Math.Ceiling(v.Driver * rate); }
                s.Currency = to; s.Updated = Store.Now();
                return "Reference " + s.ID_Reference + " is now in " + st.CurrencyShort(to) + ": total " + Store.Money(st.Total(s)) + ".";
            });

            Get("/api/Guest/GenerateClient/{idGuest}", r =>
            {
                var (b, g) = st.GuestOf(r.RI("idGuest"));
                if (g == null) throw new Refused("guest " + r.R("idGuest") + " not found");
                if (!st.Clients.TryGetValue(g.ID_Guest, out int id)) st.Clients[g.ID_Guest] = id = 9000 + st.Clients.Count + 1;
                return new { ID_Client = id, ID_Guest = g.ID_Guest, Client_Desc = g.LastName + ", " + g.FirstName, ID_Country = b.IDCountry };
            });

            // ---- departures, optionals of departures, transfers ----------------------------------------------------
            object Departures(Req r) => st.DeparturesOfGuide(r.RI("idGuide")).Where(x => x.End >= st.Today.AddDays(-r.RI("numDays")))
                .Select(x => new { Start_Date = x.Start.ToString("yyyyMMdd", Inv), start_date_txt = x.Start.ToString("yyyy-MM-dd", Inv) + " " + x.Code + " " + x.Name }).ToList();
            Get("/api/optional/getDeparturesOfGuide/{idGuide}/{numDays}", Departures);
            Get("/api/transfer/getDeparturesOfGuide/{idGuide}/{numDays}", Departures);

            Post("/api/optional/getOptionalsOfDeparture", r =>
            {
                var days = (r.S("departureDate") ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries).Select(Day).ToList();
                int guide = r.I("idGuide") ?? r.Who ?? 0;
                var rows = new List<(int Product, int Ref, object Row)>();
                foreach (var dep in st.DeparturesOfGuide(guide).Where(x => days.Contains(x.Start)))
                    foreach (var b in st.BookingsOf(dep))
                    {
                        foreach (var pb in b.Prebooked)
                            rows.Add((pb.ID_Product, b.ID_Reference, DepRow(st, dep, b.ID_Reference, "", pb.ID_Product, b.Guests.Where(g => pb.Guests.Contains(g.ID_Guest)), b.CreatedBy, null)));
                        foreach (var s in st.Sales.Where(s => s.ID_Reference_Parent == b.ID_Reference && s.Status != 99))
                            foreach (var grp in s.Services.GroupBy(v => v.ID_Product))
                                rows.Add((grp.Key, s.ID_Reference, DepRow(st, dep, s.ID_Reference, b.ID_Reference.ToString(Inv), grp.Key, b.Guests.Where(g => grp.Any(v => v.ID_Guest == g.ID_Guest)), s.CreatedBy, s.CardType)));
                    }
                return rows.OrderBy(x => x.Product).ThenBy(x => x.Ref).Select(x => x.Row).ToList();
            });

            Get("/api/transfer/transfersSearch/{idContact}/{dates}/{showNoTransfers}", r =>
            {
                var days = r.R("dates").Split('_', StringSplitOptions.RemoveEmptyEntries).Select(Day).ToList();
                bool showNo = string.Equals(r.R("showNoTransfers"), "true", StringComparison.OrdinalIgnoreCase);
                var rows = new List<object>();
                foreach (var dep in st.DeparturesOfGuide(r.RI("idContact")).Where(x => days.Contains(x.Start)))
                    foreach (var b in st.BookingsOf(dep))
                    {
                        foreach (var t in b.Transfers)
                        {
                            var day = dep.Start.AddDays(t.Day); var guests = b.Guests.Where(g => t.Guests.Count == 0 || t.Guests.Contains(g.ID_Guest)).ToList();
                            rows.Add(new
                            {
                                b.ID_Reference, t.ID_Transfer, FH_Arrival_Departure = day + TimeSpan.Parse(t.Flight, Inv), Canceled = false, FH_Pickup = day + TimeSpan.Parse(t.Pickup, Inv), Pickup_Date = day,
                                Company = t.Company ?? "", t.ID_Transfer_Type, Transfer_Type_Short = t.ID_Transfer_Type == 1 ? "IN" : "OUT", Transf_From_City = t.Transf_From_City ?? "", Transf_From = t.Transf_From ?? "",
                                Transf_To_City = t.Transf_To_City ?? "", Transf_To = t.Transf_To ?? "", Guests = Store.Names(guests), Num_Of_Guests = guests.Count, Comments = t.Comments ?? "",
                                t.ID_Provider, Provider_Desc = t.Provider_Desc ?? "", t.ID_Vehicle, Vehicle = t.Vehicle ?? "", t.ID_Driver, Driver = t.Driver ?? ""
                            });
                        }
                        // Guests of a booking without an IN (or OUT) transfer come as one row with ID_Transfer 0.
                        for (int type = 1; showNo && type <= 2; type++)
                            if (b.Transfers.All(t => t.ID_Transfer_Type != type))
                            {
                                var day = type == 1 ? dep.Start : dep.End;
                                rows.Add(new
                                {
                                    b.ID_Reference, ID_Transfer = 0, FH_Arrival_Departure = day, Canceled = false, FH_Pickup = day, Pickup_Date = day, Company = "", ID_Transfer_Type = type,
                                    Transfer_Type_Short = type == 1 ? "IN" : "OUT", Transf_From_City = "", Transf_From = "", Transf_To_City = "", Transf_To = "", Guests = Store.Names(b.Guests),
                                    Num_Of_Guests = b.Guests.Count, Comments = "", ID_Provider = (int?)null, Provider_Desc = "", ID_Vehicle = (int?)null, Vehicle = "", ID_Driver = (int?)null, Driver = ""
                                });
                            }
                    }
                return rows;
            });

            // ---- hotels and scanned bags --------------------------------------------------------------------------
            Get("/api/hotel/getHotels/{idContact}/{date}", r =>
            {
                var day = Day(r.R("date")).Date;
                var hotels = new List<object>(); var guests = new List<object>(); var seen = new HashSet<int>();
                foreach (var dep in st.DeparturesOfGuide(r.RI("idContact")).Where(x => x.Start <= day && day <= x.End))
                {
                    int n = (day - dep.Start).Days;
                    foreach (var h in dep.Hotels.Where(h => h.FromDay <= n && n <= h.ToDay))
                    {
                        if (seen.Add(h.ID_Provider))
                            hotels.Add(new { IdProvider = h.ID_Provider.ToString(Inv), ProviderDesc = st.ProviderDesc(h.ID_Provider), EntradaSalida = n == h.FromDay ? "IN" : n == h.ToDay ? "OUT" : "STAY" });
                        foreach (var b in st.BookingsOf(dep))
                            foreach (var g in b.Guests)
                                guests.Add(new
                                {
                                    IdGuest = g.ID_Guest.ToString(Inv), g.FirstName, g.LastName, IDRoomType = g.IDRoomType.ToString(Inv), RoomTypeDesc = RoomType(g.IDRoomType), RoomNumber = g.RoomNumber.ToString(Inv),
                                    IdReference = b.ID_Reference.ToString(Inv), IdProvider = h.ID_Provider.ToString(Inv), BagNumber = g.BagNumber.ToString(Inv), IdBag = g.IdBag.ToString(Inv),
                                    Checked = st.Scanned.Contains((h.ID_Provider, g.IdBag, day)) ? "1" : "0"
                                });
                    }
                }
                return new { Hotels = hotels, Guests = guests };
            });

            Post("/api/scannedBag/insertScannedBag", r =>
            {
                var (prov, bag, day, g) = Bag(st, r);
                st.Scanned.Add((prov, bag, day));
                return "Bag " + bag + " of " + g.FirstName + " " + g.LastName + " recorded at " + st.ProviderDesc(prov) + " on " + day.ToString("yyyy-MM-dd", Inv) + ".";
            });
            Post("/api/scannedBag/deleteScannedBag", r =>
            {
                var (prov, bag, day, g) = Bag(st, r);
                st.Scanned.Remove((prov, bag, day));
                return "Bag " + bag + " of " + g.FirstName + " " + g.LastName + " removed from " + st.ProviderDesc(prov) + " on " + day.ToString("yyyy-MM-dd", Inv) + ".";
            });

            // ---- meal vouchers ---------------------------------------------------------------------------------
            bool HasVoucherProducts(int idProvider) => d.Products.Any(p => p.ID_Provider == idProvider);
            Get("/api/vouchers/getVoucherCities", r => d.Cities.Where(c => d.Providers.Any(p => p.ID_City == c.ID_City && HasVoucherProducts(p.ID_Provider))).ToList());
            Get("/api/vouchers/getProvidersByCity/{idCity}", r => d.Providers.Where(p => p.ID_City == r.RI("idCity") && HasVoucherProducts(p.ID_Provider)).Select(p => new { p.ID_Provider, p.Provider_Desc }).ToList());
            Get("/api/vouchers/getVoucherProductsByProvider/{idProvider}", r => d.Products.Where(p => p.ID_Provider == r.RI("idProvider")).Select(p => new { p.ID_Product, p.Short_Description }).ToList());
            Get("/api/vouchers/getServicesOfProduct/{idProduct}/{idContact}", r =>
            {
                var p = st.Product(r.RI("idProduct"));
                return st.DeparturesOfGuide(r.RI("idContact")).SelectMany(x => x.Products.Where(dp => dp.ID_Product == p.ID_Product).Select(dp => Store.ServiceTime(p, x.Start.AddDays(dp.Day_From))))
                    .Distinct().OrderBy(x => x).Select(x => new { Service_Date = x, Has_Voucher = st.Vouchers.Any(v => v.ID_Product == p.ID_Product && v.Service_Date.Date == x.Date) }).ToList();
            });
            List<Voucher> VouchersOf(Req r) { int p = r.Need("idProduct"); var day = Day(r.S("serviceDate")).Date; return st.Vouchers.Where(v => v.ID_Product == p && v.Service_Date.Date == day).ToList(); }
            Post("/api/vouchers/getVouchersByProductAndDate", r => VouchersOf(r).Select(v =>
            {
                var now = st.CircuitsOf(v.ID_Product, v.Service_Date).Select(c => c.ID.ToString(Inv)).ToList();
                var ids = v.Circuit_List.Split(',');
                return new
                {
                    v.ID_Voucher, v.Circuit_List, Circuit_Desc_List = string.Join(",", ids.Select(id => d.Departures.FirstOrDefault(x => x.ID.ToString(Inv) == id) is Departure x ? x.Code + " " + x.Name : id)),
                    v.ID_Product, Product_Desc = v.Short_Description, isOk = ids.All(now.Contains) ? "1" : "0"
                };
            }).ToList());
            Post("/api/vouchers/GetVouchers", r => { var list = VouchersOf(r); return new { Item1 = list, Item2 = list.SelectMany(v => v.Ranges).ToList() }; });
            Post("/api/vouchers/GenerateVoucher", r =>
            {
                var v = st.Generate(r.Need("idProduct"), r.I("idContact") ?? r.Who ?? 0, r.S("confirmationNumber"), r.I("isDefinitive") == 1 || r.S("isDefinitive") == "true", Day(r.S("serviceDate")));
                return new Raw(v.ID_Voucher.ToString(Inv));
            });
            Get("/api/vouchers/getVoucher/{idVoucher}", r => (st.Vouchers.FirstOrDefault(v => v.ID_Voucher == r.RI("idVoucher")) ?? throw new Refused("voucher " + r.R("idVoucher") + " not found")).Guests);
            Get("/api/vouchers/getContactsOfProvider/{idProvider}", r => d.ProviderContacts.Where(c => c.ID_Provider == r.RI("idProvider"))
                .Select(c => new { c.ID_Contact, c.ID_Provider, c.First_Name, c.Last_Name, c.Email_FIT, c.Email_Groups, c.Email_Vouchers }).ToList());
            Post("/api/vouchers/sendVoucherByEmail", r =>
            {
                var v = st.Vouchers.FirstOrDefault(x => x.ID_Voucher == r.Need("idVoucher")) ?? throw new Refused("voucher " + r.S("idVoucher") + " not found");
                var to = d.ProviderContacts.FirstOrDefault(c => c.ID_Contact == r.Need("idContactEmailTo") && c.ID_Provider == v.ID_Provider) ?? throw new Refused("contact " + r.S("idContactEmailTo") + " is not a contact of the provider");
                int by = r.I("idContactSentBy") ?? r.Who ?? 0;
                v.Sent_Email = true; v.Sent_Contact = to.ID_Contact; v.Sent_Date = Store.Now(); v.Email_Address = to.Email; v.Email_subject = r.S("subject") ?? ""; v.Email_Body = r.S("body") ?? "";
                v.Sent_To_Full_Name = to.First_Name + " " + to.Last_Name; v.Sent_To_Email = to.Email; v.Updated_By = by; v.Updated_Date = Store.Now(); v.Updated_By_Full_Name = st.Contact(by)?.FullName ?? "";
                Mail(st, to.Email, v.Email_subject, v.Email_Body + "\n[attached: voucher_" + r.S("refCode") + "_" + v.ID_Voucher + ".pdf, " + v.Guests.Count + " lines]");
                return "Voucher " + v.ID_Voucher + " sent to " + to.Email + ".";
            });

            app.MapFallback(ctx => Handle(ctx, st, r => throw new Refused("no endpoint " + ctx.Request.Method + " " + ctx.Request.Path)));
        }

        // ---- rows in the shapes the app's models read ----------------------------------------------------------
        static object ContactJson(Contact c) => new { c.IDContact, c.IDProvider, c.FirstName, c.LastName, c.CellPhone, c.Telephone, c.AcceptedTerms, NickName = c.UserName };
        static int ParseOr(string s, int other) => int.TryParse(s, out int v) ? v : other;
        static string RoomType(int id) => id switch { 1 => "Single", 2 => "Double", 3 => "Triple", 4 => "Quadruple", _ => "Room" };
        static string PayDesc(int? id) => id switch { 1 => "Cash", 2 => "Guide TPV", 3 => "Credit Card", _ => "" };
        static string GuestName(Store st, int id) => FullName(st.GuestOf(id).G);
        static string FullName(Guest g) => g == null ? "" : g.FirstName + " " + g.LastName;
        static void Mail(Store st, string to, string subject, string body)
        {
            string mail = "To: " + to + "\nSubject: " + subject + "\n\n" + body;
            st.Outbox.Add(mail);
            Console.WriteLine("BackendApi mail:\n" + mail);
        }

        static IEnumerable<Service> Lines(JsonNode list) => (list as JsonArray ?? new JsonArray()).Select(n => new Service
        { ID_Product = Int(n, "idProduct") ?? 0, ID_Guest = Int(n, "idGuest") ?? 0, ServiceDate = Day(Str(n, "serviceDate")), Price = Dec(n, "price"), Guide = Dec(n, "guideCommission"), Driver = Dec(n, "driverCommission") }).ToList();

        static (int Provider, int Bag, DateTime Day, Guest G) Bag(Store st, Req r)
        {
            int bag = r.Need("idBag"), prov = r.Need("idProvider"); var day = Day(r.S("date")).Date;
            var b = st.D.Bookings.FirstOrDefault(x => bag > 0 && x.Guests.Any(g => g.IdBag == bag)) ?? throw new Refused("bag " + bag + " does not belong to any guest");
            // A bag is recorded only at a hotel where its guest's departure stays that night.
            var dep = st.Departure(b.ID_Departure); int n = (day - dep.Start).Days;
            if (!dep.Hotels.Any(h => h.ID_Provider == prov && h.FromDay <= n && n <= h.ToDay))
                throw new Refused("bag " + bag + " is not at " + st.ProviderDesc(prov) + " on " + day.ToString("yyyy-MM-dd", Inv));
            return (prov, bag, day, b.Guests.First(g => g.IdBag == bag));
        }

        /// <summary>The guide's optional sales by the search body: paid ones (sold, by sale day) or ones still awaiting
        /// payment (by first service day); with filterReferenceStatus 1 only the statuses listed in listOfIDReferenceStatus.</summary>
        static List<Sale> Search(Store st, Req r, bool paid)
        {
            int guide = r.I("idGuide") ?? r.Who ?? 0;
            var statuses = (r.S("listOfIDReferenceStatus") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToList();
            bool filter = r.S("filterReferenceStatus") == "1" && statuses.Count > 0;
            DateTime? from = string.IsNullOrEmpty(r.S("startDate")) ? null : Day(r.S("startDate")), to = string.IsNullOrEmpty(r.S("endDate")) ? null : Day(r.S("endDate"));
            string text = r.S("text") ?? "";
            return st.Sales.Where(s => s.CreatedBy == guide && s.Status != 99 && s.Services.Count > 0 && (s.PaymentType != null) == paid && (!filter || statuses.Contains(s.Status)))
                .Where(s => { var day = paid ? s.Created.Date : s.Services.Min(v => v.ServiceDate); return (from == null || day >= from) && (to == null || day <= to); })
                .Where(s => text == "" || s.ID_Reference.ToString(Inv).Contains(text) || s.Services.Any(v => (st.Product(v.ID_Product).Short_Description + " " + GuestName(st, v.ID_Guest)).Contains(text, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(s => s.ID_Reference).ToList();
        }

        static object RefRow(Store st, Sale s)
        {
            var first = s.Services.OrderBy(v => v.ServiceDate).First(); int? country = s.IdCountry ?? st.BookingOf(s.ID_Reference_Parent).IDCountry;
            return new
            {
                s.ID_Reference, Name = s.Name != "" ? s.Name : "Optionals of reference " + s.ID_Reference_Parent, ID_Client = s.ClientId, ID_Reference_Status = s.Status, Created_By = s.CreatedBy, Created_Date = s.Created,
                Updated_By = s.CreatedBy, Updated_Date = s.Updated, ID_Contact_In_Name_Of = s.CreatedBy, ID_Currency = s.Currency, Currency_Short = st.CurrencyShort(s.Currency),
                Client_Desc = GuestName(st, s.PayerGuest ?? 0), Reference_Status_Desc_EN = s.Status switch { 1 => "Draft", 2 => "On request", 3 => "Confirmed", 5 => "With receivable", _ => "Other" },
                Reference_Status_Desc_Internal = s.PaymentType == null ? "Pending payment" : "Paid", First_Service_Date = first.ServiceDate, ID_Product = (int?)first.ID_Product,
                Short_Description = st.Product(first.ID_Product).Short_Description, ID_Receivable = s.PaymentType == null ? null : "R" + s.ID_Reference, s.ID_Reference_Parent, ID_Sale_Type = s.SaleType,
                ID_Country = country ?? 0, Country_Desc = st.CountryDesc(country)
            };
        }

        static object SvcRow(Store st, Sale s, Service v)
        {
            var g = st.GuestOf(v.ID_Guest).G; var card = st.CardOf(s.CardType);
            return new
            {
                s.ID_Reference, v.ID_Product, st.Product(v.ID_Product).Short_Description, First_Name = g?.FirstName ?? "", Last_Name = g?.LastName ?? "", Full_Name = FullName(g), v.Age, Is_Infant = v.Age < 2,
                Price = Store.Money(v.Price), Guide_Commission_At_Reference_Currency = Store.Money(v.Guide), Driver_Commission_At_Reference_Currency = Store.Money(v.Driver), ID_Currency = s.Currency,
                Currency_Short = st.CurrencyShort(s.Currency), ID_Payment_Type = s.PaymentType, Payment_Type_Desc = PayDesc(s.PaymentType), ID_Card_Type = s.CardType, Card_Type_Code = card?.Card_Type_Code ?? "", Card_Type_Desc = card?.Card_Type_Desc ?? ""
            };
        }

        static object SoldRow(Store st, Sale s, Service v)
        {
            var g = st.GuestOf(v.ID_Guest).G; var card = st.CardOf(s.CardType);
            return new
            {
                IdReference = s.ID_Reference, ShortDescription = st.Product(v.ID_Product).Short_Description, FirstName = g?.FirstName ?? "", LastName = g?.LastName ?? "", FullName = FullName(g),
                Price = Store.Money(v.Price), GuideCommission = Store.Money(v.Guide), IDCurrency = s.Currency, CurrencyShort = st.CurrencyShort(s.Currency), IdPaymentType = s.PaymentType ?? 0,
                PaymentTypeDesc = PayDesc(s.PaymentType), IdCardType = s.CardType, CardTypeCode = card?.Card_Type_Code ?? "", CardTypeDesc = card?.Card_Type_Desc ?? ""
            };
        }

        static object DepRow(Store st, Departure dep, int idRef, string parent, int idProduct, IEnumerable<Guest> guests, int createdBy, int? cardType)
        {
            var p = st.Product(idProduct); var dp = dep.Products.FirstOrDefault(x => x.ID_Product == idProduct); var card = st.CardOf(cardType);
            return new
            {
                ID_Reference = idRef, id_reference_parent = parent, p.ID_Product, p.Short_Description, p.ID_Product_Type, Service_Date = dep.Start.AddDays(dp?.Day_From ?? 0), full_name = Store.Names(guests),
                created_by = createdBy.ToString(Inv), created_by_name = st.Contact(createdBy)?.FullName ?? "Office", dep.Code, Card_Type_Code = card?.Card_Type_Code ?? "", Card_Type_Desc = card?.Card_Type_Desc ?? ""
            };
        }
    }
}

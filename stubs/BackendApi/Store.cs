// Stand-in for the travel backend REST API that the tour-guide app calls: the data it loads from its JSON file
// and the rules it keeps in memory (sales, pending references, cancellations, scanned bags, meal vouchers, e-mails).
using System.Globalization;
using System.Text.Json;

namespace BackendApi
{
    public class Contact { public int IDContact, IDProvider; public string FirstName, LastName, UserName, Password, CellPhone, Telephone, Email; public bool AcceptedTerms; public List<int> Roles = new(); public string FullName => FirstName + " " + LastName; }
    public class Currency { public int ID; public string Short; }
    public class ExchangeRate { public int From, To; public decimal Rate; }
    public class Country { public int IDCountry; public string CountryDesc; }
    public class CardType { public int ID_Card_Type; public string Card_Type_Desc, Card_Type_Code; }
    public class City { public int ID_City; public string City_Desc; }
    public class Provider { public int ID_Provider, ID_City; public string Provider_Desc; }
    public class ProviderContact { public int ID_Contact, ID_Provider; public string First_Name, Last_Name, Email; public bool Email_FIT, Email_Groups, Email_Vouchers; }
    public class AgeRange { public int From, To; }
    public class PriceRow { public int Currency, AgeFrom, AgeTo, Price, GuideCommission, DriverCommission; }
    public class Product { public int ID_Product, ID_Product_Type; public int? ID_Provider; public string Short_Description, ServiceTime; public List<PriceRow> Prices = new(); }
    public class DepProduct { public int ID_Product, Day_From; }
    public class DepHotel { public int ID_Provider, FromDay, ToDay; }
    public class Departure { public int ID, IDGuide, StartOffset, Days; public string Code, Name; public List<DepProduct> Products = new(); public List<DepHotel> Hotels = new(); public DateTime Start; public DateTime End => Start.AddDays(Days - 1); }
    public class Guest { public int ID_Guest, Age, IDRoomType, RoomNumber, IdBag, BagNumber; public string FirstName, LastName; }
    public class TransferRow { public int ID_Transfer, ID_Transfer_Type, Day; public int? ID_Provider, ID_Vehicle, ID_Driver; public string Flight, Pickup, Company, Transf_From_City, Transf_From, Transf_To_City, Transf_To, Comments, Provider_Desc, Vehicle, Driver; public List<int> Guests = new(); }
    public class Prebooked { public int ID_Product; public List<int> Guests = new(); }
    public class Booking { public int ID_Reference, ID_Departure, IDCountry, CreatedBy; public List<Guest> Guests = new(); public List<TransferRow> Transfers = new(); public List<Prebooked> Prebooked = new(); }
    public class Service { public int ID_Product, ID_Guest, Age; public DateTime ServiceDate; public decimal Price, Guide, Driver; }
    /// <summary>An optional sale hanging from a booking: status 3 (confirmed) without PaymentType is pending payment.</summary>
    public class Sale { public int ID_Reference, ID_Reference_Parent, CreatedBy, SaleOffset, Currency = 124, Status = 3, SaleType = 2, ClientId; public int? PaymentType, CardType, IdCountry, PayerGuest, LockedBy; public string Name = "", Email = "", Address = "", City = "", PostalCode = ""; public DateTime Created, Updated; public decimal? CancelFee; public List<Service> Services = new(); }
    public class VoucherSeed { public int ID_Voucher, ID_Product, ServiceOffset, CreatedBy, CreatedOffset; public string confirmation_number; public bool is_Definitive; }
    public class VoucherRange { public int ID_Voucher, ID_Voucher_Range, age_from, age_to, num_Guests, max_Num_Guests; }
    public class VoucherGuest { public int ID_Voucher, ID_Guest, age, ID_Voucher_Range, ID_Product, Created_By, Updated_By; public string First_Name, Last_Name, Short_Description; public bool is_staff, Deleted; public DateTime Created_Date, Updated_Date; }
    public class Voucher
    {
        public int ID_Voucher, ID_Provider, ID_Product, Num_Staff, Sent_Contact, Created_By, Updated_By;
        public string Circuit_List, Short_Description, confirmation_number, Email_Address, Email_subject, Email_Body, Sent_To_Full_Name, Updated_By_Full_Name, Sent_To_Email;
        public DateTime Departure_Date, Service_Date, Created_Date, Updated_Date; public DateTime? Sent_Date; public bool is_Definitive, Sent_Email;
        [System.Text.Json.Serialization.JsonIgnore] public List<VoucherRange> Ranges = new();
        [System.Text.Json.Serialization.JsonIgnore] public List<VoucherGuest> Guests = new();
    }

    public class Data
    {
        public string MinAppVersion; public decimal CancellationFeePercent;
        public List<Contact> Contacts = new(); public List<Currency> Currencies = new(); public List<ExchangeRate> ExchangeRates = new();
        public List<Country> Countries = new(); public List<CardType> CardTypes = new(); public List<City> Cities = new();
        public List<Provider> Providers = new(); public List<ProviderContact> ProviderContacts = new(); public List<AgeRange> AgeRanges = new();
        public List<Product> Products = new(); public List<Departure> Departures = new(); public List<Booking> Bookings = new();
        public List<Sale> Sales = new(); public List<VoucherSeed> Vouchers = new();
    }

    /// <summary>A rule broken by a request; the message goes back to the app as {"Message": ...}.</summary>
    public class Refused : Exception { public Refused(string m) : base(m) { } }

    public class Store
    {
        public readonly object Gate = new object();
        public readonly Data D;
        public readonly DateTime Today;
        public readonly List<Voucher> Vouchers = new();
        public readonly HashSet<(int Provider, int Bag, DateTime Date)> Scanned = new();
        public readonly List<string> Outbox = new();
        public readonly List<string> ErrorReports = new();
        public readonly Dictionary<int, int> Clients = new();
        public List<Sale> Sales => D.Sales;

        public Store(string dataFile, DateTime today)
        {
            var opts = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            string json = File.ReadAllText(dataFile);
            D = JsonSerializer.Deserialize<Data>(json, opts);
            Today = DateTime.SpecifyKind(today.Date, DateTimeKind.Unspecified);
            foreach (var d in D.Departures) d.Start = Today.AddDays(d.StartOffset);
            foreach (var s in D.Sales)
            {
                s.Created = s.Updated = Today.AddDays(s.SaleOffset).AddHours(10);
                var b = BookingOf(s.ID_Reference_Parent);
                foreach (var v in s.Services) PriceService(v, b, s.Currency);
                s.PayerGuest ??= s.Services.Select(v => v.ID_Guest).FirstOrDefault();
            }
            foreach (var v in D.Vouchers)
                Generate(v.ID_Product, v.CreatedBy, v.confirmation_number, v.is_Definitive, ServiceTime(Product(v.ID_Product), Today.AddDays(v.ServiceOffset)), v.ID_Voucher, Today.AddDays(v.CreatedOffset).AddHours(9));
        }

        public static DateTime Now() => new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
        public static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        public Contact Contact(int id) => D.Contacts.FirstOrDefault(c => c.IDContact == id);
        public Product Product(int id) => D.Products.FirstOrDefault(p => p.ID_Product == id) ?? throw new Refused("product " + id + " not found");
        public Departure Departure(int id) => D.Departures.First(d => d.ID == id);
        public Booking BookingOf(int id) => D.Bookings.FirstOrDefault(b => b.ID_Reference == id) ?? throw new Refused("booking " + id + " not found");
        public Sale SaleOf(int id) => Sales.FirstOrDefault(s => s.ID_Reference == id) ?? throw new Refused("reference " + id + " not found");
        public (Booking B, Guest G) GuestOf(int id) => D.Bookings.SelectMany(b => b.Guests.Select(g => (b, g))).FirstOrDefault(x => x.g.ID_Guest == id);
        public string CurrencyShort(int id) => D.Currencies.FirstOrDefault(c => c.ID == id)?.Short ?? throw new Refused("currency " + id + " not found");
        public CardType CardOf(int? id) => D.CardTypes.FirstOrDefault(c => c.ID_Card_Type == id);
        public string CountryDesc(int? id) => D.Countries.FirstOrDefault(c => c.IDCountry == id)?.CountryDesc ?? "";
        public string ProviderDesc(int id) => D.Providers.FirstOrDefault(p => p.ID_Provider == id)?.Provider_Desc ?? "";
        public int NextReferenceId() => Math.Max(D.Bookings.Max(b => b.ID_Reference), Sales.Count == 0 ? 7000 : Sales.Max(s => s.ID_Reference)) + 1;
        public static string Names(IEnumerable<Guest> gs) => string.Join(";", gs.Select(g => g.LastName + "," + g.FirstName));
        public static DateTime ServiceTime(Product p, DateTime day) => string.IsNullOrEmpty(p.ServiceTime) ? day.Date : day.Date + TimeSpan.Parse(p.ServiceTime, CultureInfo.InvariantCulture);
        public IEnumerable<Departure> DeparturesOfGuide(int idGuide) => D.Departures.Where(d => d.IDGuide == idGuide).OrderBy(d => d.Start);
        public IEnumerable<Booking> BookingsOf(Departure d) => D.Bookings.Where(b => b.ID_Departure == d.ID).OrderBy(b => b.ID_Reference);

        public decimal RateOf(int from, int to)
        {
            if (from == to) return 1;
            return D.ExchangeRates.FirstOrDefault(r => r.From == from && r.To == to)?.Rate ?? throw new Refused("no exchange rate from " + from + " to " + to);
        }

        /// <summary>The catalogue price of a product for an age (99 = adult) in a currency.</summary>
        public PriceRow PriceOf(int idProduct, int currency, int age) =>
            Product(idProduct).Prices.FirstOrDefault(p => p.Currency == currency && age >= p.AgeFrom && age <= p.AgeTo);

        /// <summary>Fills a sale line from the catalogue (CAD) converted to the sale currency, each part rounded up as the app does.</summary>
        void PriceService(Service v, Booking b, int currency)
        {
            var g = b.Guests.FirstOrDefault(x => x.ID_Guest == v.ID_Guest) ?? throw new Refused("guest " + v.ID_Guest + " is not in booking " + b.ID_Reference);
            var dp = Departure(b.ID_Departure).Products.FirstOrDefault(x => x.ID_Product == v.ID_Product) ?? throw new Refused("product " + v.ID_Product + " is not sold on booking " + b.ID_Reference);
            var p = PriceOf(v.ID_Product, 124, g.Age) ?? throw new Refused("no_price for product " + v.ID_Product);
            v.Age = g.Age; v.ServiceDate = Departure(b.ID_Departure).Start.AddDays(dp.Day_From);
            v.Price = Convert(p.Price, currency); v.Guide = Convert(p.GuideCommission, currency); v.Driver = Convert(p.DriverCommission, currency);
        }

        public decimal Convert(decimal cad, int currency) => currency == 124 ? cad : Math.Ceiling(cad * RateOf(124, currency));
        public decimal Total(Sale s) => s.Services.Sum(v => v.Price + v.Guide + v.Driver);

        /// <summary>Opens a sale (paid or pending) on a booking from the priced lines the app sends; prices come in CAD, the catalogue currency.</summary>
        public Sale NewSale(int idParent, int createdBy, int currency, int saleType, int? payer, IEnumerable<Service> lines)
        {
            var b = BookingOf(idParent);
            CurrencyShort(currency);
            var s = new Sale { ID_Reference = NextReferenceId(), ID_Reference_Parent = idParent, CreatedBy = createdBy, Currency = currency, SaleType = saleType, Created = Now(), Updated = Now() };
            foreach (var l in lines)
            {
                var g = b.Guests.FirstOrDefault(x => x.ID_Guest == l.ID_Guest) ?? throw new Refused("guest " + l.ID_Guest + " is not in booking " + idParent);
                Product(l.ID_Product);
                s.Services.Add(new Service { ID_Product = l.ID_Product, ID_Guest = l.ID_Guest, Age = g.Age, ServiceDate = l.ServiceDate.Date, Price = Convert(l.Price, currency), Guide = Convert(l.Guide, currency), Driver = Convert(l.Driver, currency) });
            }
            if (s.Services.Count == 0) throw new Refused("there are no optionals to sell");
            s.PayerGuest = payer > 0 ? payer : s.Services.Select(v => v.ID_Guest).First();
            Sales.Add(s);
            return s;
        }

        public void Pay(Sale s, int paymentType, string cardType, int? idCountry, string email, string address, string city, string postalCode)
        {
            // The texts are the app's own status keys, which its payment pages turn into messages.
            if (!string.IsNullOrWhiteSpace(email) && !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new Refused("emailWrong");
            if (idCountry == null || D.Countries.All(c => c.IDCountry != idCountry)) throw new Refused("emptyCountry");
            int? card = null;
            if (paymentType == 2)
            {
                if (!int.TryParse(cardType, out int c) || CardOf(c) == null) throw new Refused("emptyCreditCardType");
                card = c;
            }
            s.PaymentType = paymentType; s.CardType = card; s.IdCountry = idCountry;
            s.Email = email ?? ""; s.Address = address ?? ""; s.City = city ?? ""; s.PostalCode = postalCode ?? ""; s.Updated = Now();
        }

        public bool Selected(Booking b, int idProduct, int idGuest) =>
            b.Prebooked.Any(p => p.ID_Product == idProduct && p.Guests.Contains(idGuest)) ||
            Sales.Any(s => s.ID_Reference_Parent == b.ID_Reference && s.Status != 99 && s.Services.Any(v => v.ID_Product == idProduct && v.ID_Guest == idGuest));

        /// <summary>The departures (circuits) whose programme has the product on the given day.</summary>
        public List<Departure> CircuitsOf(int idProduct, DateTime day) =>
            D.Departures.Where(d => d.Products.Any(p => p.ID_Product == idProduct && d.Start.AddDays(p.Day_From) == day.Date)).OrderBy(d => d.ID).ToList();

        /// <summary>Makes a meal voucher for a product and service day from the guests and guides of the circuits eating there.</summary>
        public Voucher Generate(int idProduct, int idContact, string confirmation, bool definitive, DateTime serviceDate, int id = 0, DateTime? created = null)
        {
            var p = Product(idProduct);
            var same = Vouchers.Where(v => v.ID_Product == idProduct && v.Service_Date.Date == serviceDate.Date).ToList();
            if (same.Any(v => v.is_Definitive)) throw new Refused("A definitive voucher already exists for this service: contact with an administrator.");
            if (string.IsNullOrEmpty(confirmation)) confirmation = same.OrderByDescending(v => v.Created_Date).Select(v => v.confirmation_number).FirstOrDefault();
            if (string.IsNullOrEmpty(confirmation) && created == null) throw new Refused("There is no confirmation number for this service yet: contact with an administrator.");
            if (definitive && serviceDate.Date > Today) throw new Refused("A definitive voucher can only be made on or after the service date: contact with an administrator.");
            var circuits = CircuitsOf(idProduct, serviceDate);
            if (circuits.Count == 0) throw new Refused("No circuit has this service on " + serviceDate.ToString("yyyy-MM-dd") + ": contact with an administrator.");
            var when = created ?? Now();
            var v = new Voucher
            {
                ID_Voucher = id > 0 ? id : (Vouchers.Count == 0 ? 1 : Vouchers.Max(x => x.ID_Voucher) + 1), ID_Provider = p.ID_Provider ?? 0, ID_Product = idProduct,
                Short_Description = p.Short_Description, Circuit_List = string.Join(",", circuits.Select(c => c.ID)), Departure_Date = circuits.Min(c => c.Start),
                Service_Date = serviceDate, confirmation_number = confirmation, is_Definitive = definitive, Created_By = idContact, Created_Date = when,
                Updated_By = idContact, Updated_Date = when, Updated_By_Full_Name = Contact(idContact)?.FullName ?? "", Email_Address = "", Email_subject = "", Email_Body = "",
                Sent_To_Full_Name = "", Sent_To_Email = "", Num_Staff = circuits.Select(c => c.IDGuide).Distinct().Count()
            };
            var guests = circuits.SelectMany(BookingsOf).SelectMany(b => b.Guests).ToList();
            for (int i = 0; i < D.AgeRanges.Count; i++)
            {
                var r = D.AgeRanges[i];
                int n = guests.Count(g => g.Age >= r.From && g.Age <= r.To);
                int max = Math.Max(n, same.SelectMany(x => x.Ranges).Where(x => x.age_from == r.From && x.age_to == r.To).Select(x => x.max_Num_Guests).DefaultIfEmpty(0).Max());
                if (max > 0) v.Ranges.Add(new VoucherRange { ID_Voucher = v.ID_Voucher, ID_Voucher_Range = i + 1, age_from = r.From, age_to = r.To, num_Guests = n, max_Num_Guests = max });
                foreach (var g in guests.Where(g => g.Age >= r.From && g.Age <= r.To))
                    v.Guests.Add(new VoucherGuest { ID_Voucher = v.ID_Voucher, ID_Guest = g.ID_Guest, First_Name = g.FirstName, Last_Name = g.LastName, age = g.Age, ID_Voucher_Range = i + 1, ID_Product = idProduct, Short_Description = p.Short_Description, Created_By = idContact, Created_Date = when, Updated_By = idContact, Updated_Date = when });
            }
            // Guides eat with their groups: staff rows carry the contact id negated so they never clash with guest ids.
            foreach (var c in circuits.Select(c => Contact(c.IDGuide)).Where(c => c != null).Distinct())
                v.Guests.Add(new VoucherGuest { ID_Voucher = v.ID_Voucher, ID_Guest = -c.IDContact, First_Name = c.FirstName, Last_Name = c.LastName, age = 99, is_staff = true, ID_Product = idProduct, Short_Description = p.Short_Description, Created_By = idContact, Created_Date = when, Updated_By = idContact, Updated_Date = when });
            Vouchers.Add(v);
            return v;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using AppMobile.Models;
using AppMobile.RestWebService;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>Menu -> Guests (sell optionals): guests of a date, optionals per guest, price summary, cash, card terminal,
    /// pending. Sales are made as guide scosta on her own departure (NF3, 20 days ahead: bookings 1005 and 1006), each test
    /// on guest/optional pairs no other test sells, so they hold in any order.</summary>
    [Collection("phone")]
    public class SalesTests
    {
        readonly Backend backend;
        static readonly string Day20 = DateTime.Today.AddDays(20).ToString("yyyy-MM-dd");

        public SalesTests(Backend backend) { this.backend = backend; }

        Phone.Phone LogIn(string user = "scosta", string password = "guide3") => backend.Open("btGuestsSellOptionals", user, password);

        /// <summary>Opens booking row i of the guests 20 days ahead and taps the optional rows given ([n] through all groups).</summary>
        Phone.Phone Choose(int booking, params int[] rows)
        {
            var phone = LogIn();
            phone.Do("date datePicker " + Day20);
            phone.Do("select GuestsListView " + booking);
            foreach (var r in rows) phone.Do($"tap OptionalsListView [{r}]");
            return phone;
        }

        static string Text(Phone.Phone phone, string label) => phone.Find<Label>(label).Text;
        static string Alert(Phone.Phone phone) => Assert.IsType<AlertArguments>(phone.Dialog).Message;

        JArray Post(string path, string json)
        {
            using var http = new HttpClient();
            var body = http.PostAsync(backend.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            var token = JToken.Parse(body);
            return token as JArray ?? (JArray)token["DtGuideOptionals"];
        }
        JArray Paid() => Post("api/optional/referencesSearch", "{\"idGuide\":\"3\",\"listOfIDReferenceStatus\":\"3\",\"filterReferenceStatus\":\"1\"}");
        JArray Pending() => Post("api/reference/referencesSearchDT", "{\"idGuide\":3,\"listOfIDReferenceStatus\":\"3\",\"filterReferenceStatus\":1}");

        static void BackAtGuestsOf(Phone.Phone phone, string day)
        {
            Assert.IsType<ReferencesGuestsByDatePage>(phone.Page);
            Assert.Equal(day, phone.Find<DatePicker>("datePicker").Date.ToString("yyyy-MM-dd"));
        }

        /// <summary>One row per booking with its guests' names (children with their age) and the adults/children tally;
        /// search by name or code and the "my guests" switch filter it, a date change reloads.</summary>
        [Fact]
        public void Guests_of_a_date_grouped_per_booking_filtered_and_reloaded()
        {
            var phone = LogIn("lmartin", "guide1");
            var screen = phone.Screen();
            Assert.Contains("[0] 1001 | EC8 | Ruiz, Carlos / Ruiz, Elena / Ruiz, Lucas (8 years)", screen);
            Assert.Contains("[1] 1002 | EC8 | Lopez, Ana / Perez, Jorge", screen);
            Assert.Contains("[2] 1004 | QC4 |", screen);
            Assert.Equal("Guests\n6 Adults and 2 Children", Text(phone, "titleLabel"));

            phone.Do("toggle swMyGuests");
            Assert.Equal(2, phone.Find<ListView>("GuestsListView").ItemsSource.Cast<object>().Count());
            Assert.Equal("Guests\n4 Adults and 1 Child", Text(phone, "titleLabel"));
            phone.Do("search searchBar qc4");
            Assert.Equal("There are not guests for that search", Text(phone, "titleLabel"));
            phone.Do("toggle swMyGuests");
            phone.Do("search searchBar PEREZ");
            Assert.Contains("[0] 1002 | EC8 | Lopez, Ana / Perez, Jorge", phone.Screen());
            Assert.Equal("Guests\n2 Adults and 0 Children", Text(phone, "titleLabel"));

            phone.Do("date datePicker " + Day20);
            Assert.Equal("", phone.Find<SearchBar>("searchBar").Text);
            Assert.Equal("Guests\n4 Adults and 1 Child", Text(phone, "titleLabel"));
            Assert.Contains("[1] 1006 | NF3 | Roy, Luc / Roy, Julie", phone.Screen());
            phone.Do("select GuestsListView 1");
            Assert.IsType<ReferenceGuestsOptionalsPage>(phone.Page);
            Assert.Equal("Optionals products for 1006 reference", Text(phone, "titleLabel"));
        }

        /// <summary>Adults and a child on one optional: CAD total of price + guide + driver commission; a wrong e-mail is
        /// refused by the page; the sale is recorded as cash and the guests of the date come back.</summary>
        [Fact]
        public void Cash_sale_of_two_guests_is_recorded_and_returns_to_the_guests_of_the_date()
        {
            // Niagara: Ben (7) and Kate; Tom added and removed again; the header collapses and expands the group.
            var phone = Choose(0, 0, 1, 2, 2);
            phone.Do("tap OptionalsListView 0");
            Assert.Empty(((ITemplatedItemsList<Cell>)phone.Find<ListView>("OptionalsListView").TemplatedItems).GetGroup(0));
            phone.Do("tap OptionalsListView 0");
            Assert.Contains("[1] Green, Kate | Room: 401 | -1 | remove.png", phone.Screen());
            Assert.Contains("[2] Green, Tom | Room: 401 | -1 | add.png", phone.Screen());
            phone.Do("tap Confirm");
            Assert.Equal("Total: 86 CAD", Text(phone, "totalPrice"));   // Ben 30+3+1, Kate 45+5+2

            phone.Do("tap btnCash");
            Assert.Equal(new[] { "Green, Kate" }, phone.Find<Picker>("adultPicker").Items);   // adults only pay
            Assert.Equal("United States", phone.Find<Picker>("countryPicker").SelectedItem);   // the booking's country
            phone.Do("type emailEntry kate@green");
            phone.Do("tap btnPay");
            Assert.Equal("Email syntax is wrong.", Alert(phone));
            phone.Do("Ok");
            phone.Do("type emailEntry kate@mail.green.travel");
            phone.Do("tap btnPay");
            phone.Do("Yes");
            Assert.Equal("Successful confirmation!", Alert(phone));
            phone.Do("Ok");
            BackAtGuestsOf(phone, Day20);

            var sold = Paid().Where(r => (string)r["ShortDescription"] == "Niagara Falls Boat Cruise" && ((string)r["LastName"]) == "Green").ToList();
            Assert.Equal(new[] { "Ben:30.00", "Kate:45.00" }, sold.Select(r => r["FirstName"] + ":" + r["Price"]).OrderBy(x => x));
            Assert.All(sold, r => Assert.Equal("Cash", (string)r["PaymentTypeDesc"]));
        }

        [Fact]
        public void Guide_TPV_sale_is_recorded_with_the_card_type_and_payer()
        {
            var phone = Choose(1, 2, 3);   // CN Tower: Julie and Luc
            phone.Do("tap Confirm");
            Assert.Equal("Total: 150 CAD", Text(phone, "totalPrice"));
            phone.Do("tap btnGuideTPV");
            Assert.Equal("Canada", phone.Find<Picker>("countryPicker").SelectedItem);
            phone.Do("pick creditCardTypePicker 2");
            phone.Do("pick adultPicker 1");
            phone.Do("tap btnPay");
            phone.Do("Yes");
            Assert.Equal("Successful confirmation!", Alert(phone));
            phone.Do("Ok");
            BackAtGuestsOf(phone, Day20);

            var sold = Paid().Where(r => (string)r["ShortDescription"] == "CN Tower Dinner" && (string)r["LastName"] == "Roy").ToList();
            Assert.Equal(2, sold.Count);
            Assert.All(sold, r => Assert.Equal(("Guide TPV", "American Express"), ((string)r["PaymentTypeDesc"], (string)r["CardTypeDesc"])));
        }

        /// <summary>USD converts price, guide and driver commission one by one, each rounded up; the card terminal is off
        /// in USD; back to CAD restores the total; Pending creates the pending reference in USD.</summary>
        [Fact]
        public void Pending_in_USD_converts_each_part_and_creates_the_pending_reference()
        {
            var phone = Choose(0, 5, 8);   // Tom: CN Tower and Helicopter Tour
            phone.Do("tap Confirm");
            Assert.Equal("Total: 245 CAD", Text(phone, "totalPrice"));
            phone.Do("pick currencyPicker 1");
            Assert.Equal("Total: 185 USD", Text(phone, "totalPrice"));   // 49+6+3 + 111+12+4 at 0.74
            Assert.False(phone.Find<Button>("btnGuideTPV").IsEnabled);
            phone.Do("pick currencyPicker 0");
            Assert.Equal("Total: 245 CAD", Text(phone, "totalPrice"));
            phone.Do("pick currencyPicker 1");
            phone.Do("tap btnPending");
            Assert.Null(phone.Dialog);
            BackAtGuestsOf(phone, Day20);

            var tom = Pending().Where(r => (string)r["Full_Name"] == "Tom Green").ToList();
            Assert.Equal(new[] { "CN Tower Dinner:49.00", "Helicopter Tour:111.00" }, tom.Select(r => r["Short_Description"] + ":" + r["Price"]).OrderBy(x => x));
            Assert.All(tom, r => Assert.Equal("USD", (string)r["Currency_Short"]));
        }

        /// <summary>An optional the backend has no price for at a guest's age (Helicopter Tour for a child) is named in the
        /// page's alert instead of reaching the summary; without that guest the optional is priced.</summary>
        [Fact]
        public void Missing_price_shows_the_alert_and_no_summary()
        {
            var phone = Choose(0, 6, 7);   // Helicopter Tour: Ben (7) and Kate
            phone.Do("tap Confirm");
            Assert.Equal("The price of the optional Helicopter Tour could not be recovered. Please, contact an administrator.", Alert(phone));
            phone.Do("Ok");
            Assert.IsType<MenuPage>(phone.Page);

            phone.Do("back");
            phone.Do("tap OptionalsListView [6]");
            phone.Do("tap Confirm");
            Assert.Equal("Total: 170 CAD", Text(phone, "totalPrice"));
        }

        /// <summary>When the countries could not be loaded the payment page says so instead of paying.</summary>
        [Fact]
        public void Payment_without_the_country_list_is_refused_by_the_page()
        {
            var phone = LogIn();
            var offline = new RestWebApiService("http://127.0.0.1:9/");
            var sale = new ReferenceSales { idReferenceParent = 1005, date = Day20 };
            var adults = new List<Clients> { new Clients(11, "Niagara Falls Boat Cruise", "Green, Tom", "Room: 401", 0, 12, 99, true) };
            phone.Run(() => phone.Page.Navigation.PushAsync(new CashPage(sale, adults, new Contact { IDContact = 3 }, offline)));
            Assert.Equal("Unexpected error.", Alert(phone));
            phone.Do("Ok");
            phone.Do("tap btnPay");
            Assert.StartsWith("Country selector is empty", Alert(phone));
        }

        /// <summary>With the countries loaded but none chosen (a sale of no booking) neither payment page goes on to pay.</summary>
        [Fact]
        public void Payment_without_a_chosen_country_is_refused_by_the_page()
        {
            var phone = LogIn();
            var adults = new List<Clients> { new Clients(11, "Niagara Falls Boat Cruise", "Green, Tom", "Room: 401", 0, 12, 99, true) };
            foreach (bool cash in new[] { true, false })
            {
                var sale = new ReferenceSales { date = Day20 };
                var contact = new Contact { IDContact = 3 };
                var service = new RestWebApiService(backend.Url);
                phone.Run(() => phone.Page.Navigation.PushAsync(cash ? new CashPage(sale, adults, contact, service) : new GuideTPVPage(sale, adults, contact, service)));
                while (phone.Dialog != null) phone.Do("Ok");
                phone.Do("type emailEntry tom@green.com");
                if (!cash) { phone.Do("pick creditCardTypePicker 1"); phone.Do("pick adultPicker 0"); }
                phone.Do("tap btnPay");
                Assert.Equal(cash ? "Country selector is empty because we could not fill it out. Please connect to a network and reload this screen." : "Unexpected error.", Alert(phone));
                phone.Do("Ok");
                Assert.Null(phone.Dialog);
                phone.Do("back");
            }
        }
    }
}

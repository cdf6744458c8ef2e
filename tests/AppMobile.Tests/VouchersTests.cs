using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppMobile.Models;
using AppMobile.RestWebService;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>Menu -> "Meal vouchers" as a guide does it: choose the service, list and generate vouchers, view one, send it.
    /// Product 31 (lunch at Maple Leaf Restaurant) is served on T to tours EC8 and QC4 (voucher 1) and on T+3 to tour OQ6.</summary>
    [Collection("phone")]
    public class VouchersTests
    {
        readonly Backend backend;

        public VouchersTests(Backend backend) { this.backend = backend; }

        /// <summary>Logs lmartin in and chooses Toronto, provider number <paramref name="provider"/> (1 Maple Leaf Restaurant,
        /// 2 Lakeview Grill), its meal and service date number <paramref name="date"/>, on <paramref name="on"/> (else the shared backend).</summary>
        Phone.Phone Choose(int date, int provider = 1, Backend on = null)
        {
            var phone = (on ?? backend).LogIn();
            foreach (var line in new[] { "tap btVouchers", "pick pCities 1",
                "pick pProviders " + provider, "pick pProducts 1", "pick pServiceDates " + date })
                phone.Do(line);
            return phone;
        }

        static string Text(Phone.Phone phone, string label) => phone.Find<Label>(label).Text;
        static AlertArguments Alert(Phone.Phone phone) => Assert.IsType<AlertArguments>(phone.Dialog);
        static List<VouchersHeader> Vouchers(Phone.Phone phone) => ((IEnumerable<VouchersHeader>)phone.Find<ListView>("VouchersListView").ItemsSource).ToList();
        static void Open(Phone.Phone phone, int idVoucher) => phone.Do("select VouchersListView " + Vouchers(phone).FindIndex(v => v.ID_Voucher == idVoucher));

        /// <summary>The office agent makes a voucher of T+3 with its confirmation number (the guide can then make updates).</summary>
        int AgentVoucher() => int.Parse(new RestWebApiService(backend.Url).GenerateVoucher(31, 0, "ML-5000", false, DateTime.Today.AddDays(3).ToString("yyyy-MM-dd 12:30:00")).Result);

        static List<VoucherGuestsAux> Guests(Phone.Phone phone) => ((IEnumerable<VoucherGuestsAux>)phone.Find<ListView>("GuestsListView").ItemsSource).ToList();

        /// <summary>The Resume tab's age-range grid, one "ranges|guests|max" line per row.</summary>
        static List<string> Totals(Phone.Phone phone) => phone.Find<Grid>("gridVoucher").Children.GroupBy(Grid.GetRow).OrderBy(g => g.Key)
            .Select(g => string.Join("|", g.OrderBy(Grid.GetColumn).Select(l => ((Label)l).Text))).ToList();

        [Fact]
        public void Choosing_city_provider_product_and_date_lists_its_vouchers_and_a_sample_opens_them()
        {
            var phone = Choose(0);
            Assert.Equal(2, phone.Find<Picker>("pServiceDates").Items.Count);
            var samples = (List<VoucherSampleAux>)phone.Find<ListView>("VouchersListView").ItemsSource;
            var first = Assert.Single(samples, s => s.IDVoucher == 1);
            Assert.True(first.isOk);
            Assert.Equal("EC8 Eastern Canada\nQC4 Quebec Express", first.CircuitsNames);

            phone.Do("select VouchersListView 0");
            Assert.IsType<VoucherMealsSelectPage>(phone.Page);
            Assert.Contains(Vouchers(phone), v => v.ID_Voucher == 1 && v.confirmation_number == "ML-4471");
        }

        /// <summary>Before the service date only updates can be generated: the definitive voucher is refused by the page
        /// (as written, "today or later"); an update is made from the tour's guests and guide and opened.</summary>
        [Fact]
        public void Before_the_service_date_a_definitive_voucher_is_refused_and_an_update_is_generated_and_opened()
        {
            int agent = AgentVoucher();
            var phone = Choose(1);
            phone.Do("select VouchersListView 0");
            var before = Vouchers(phone).Select(v => v.ID_Voucher).ToList();
            Assert.Contains(agent, before);

            phone.Do("tap btnGenerateVoucher");
            Assert.StartsWith("You can only generate the voucher if the service date is today", Alert(phone).Message);
            phone.Do("Ok");
            Assert.Equal(before, Vouchers(phone).Select(v => v.ID_Voucher));

            phone.Do("tap btnGenerateUpdate");
            Assert.IsType<VoucherMealsViewPage>(phone.Page);
            int id = int.Parse(Text(phone, "lblRef"));
            Assert.DoesNotContain(id, before);
            Assert.Equal("ML-5000", Text(phone, "lblConfirmationNumber"));
            Assert.Equal(new[] { "Age Ranges|Guests|Max", "3 to 11 years|1|1", "Adults|2|2", "Staff|1|1" }, Totals(phone));
            Assert.Equal(new[] { "Smith, Emma", "Smith, John", "Smith, Mary", "Martin, Laura" }, Guests(phone).Select(g => g.FullName));

            phone.Do("back");
            Assert.Equal(id, Vouchers(phone).Max(v => v.ID_Voucher));
        }

        /// <summary>Voucher 1: the summary of its ranges and staff; the guests (children, adults, then staff) searched
        /// by name or kind, each result numbered again from 1.</summary>
        [Fact]
        public void A_voucher_shows_its_totals_and_its_guests_searched_and_counted()
        {
            var phone = Choose(0);
            phone.Do("select VouchersListView 0");
            Open(phone, 1);
            Assert.IsType<VoucherMealsViewPage>(phone.Page);
            Assert.Equal(("1", "ML-4471"), (Text(phone, "lblRef"), Text(phone, "lblConfirmationNumber")));
            Assert.Equal(new[] { "Age Ranges|Guests|Max", "3 to 11 years|2|2", "Adults|6|6", "Staff|2|2" }, Totals(phone));

            phone.Do("tab 1");
            var all = Guests(phone);
            Assert.Equal(10, all.Count);
            Assert.Equal(Enumerable.Range(1, 10), all.Select(g => g.Counter));
            Assert.Equal(new[] { "8 Years", "10 Years" }, all.Take(2).Select(g => g.ChildOrStaff));
            Assert.Equal(new[] { "Martin, Laura", "Girard, Paul" }, all.Skip(8).Select(g => g.FullName));

            phone.Do("search searchBar DUBOIS");
            Assert.Equal(new[] { (1, "Dubois, Chloe"), (2, "Dubois, Pierre"), (3, "Dubois, Marie") }, Guests(phone).Select(g => (g.Counter, g.FullName)));
            phone.Do("search searchBar staff");
            Assert.Equal(new[] { (1, "Martin, Laura"), (2, "Girard, Paul") }, Guests(phone).Select(g => (g.Counter, g.FullName)));
            phone.Do("search searchBar nobody");
            Assert.Empty(Guests(phone));
            phone.Do("search searchBar");
            Assert.Equal(10, Guests(phone).Count);
        }

        /// <summary>On the service date the definitive voucher is made, sent to the provider's contact that takes vouchers
        /// and the menu comes back; after it no other voucher of that service can be generated.</summary>
        [Fact]
        public void On_the_service_date_the_definitive_voucher_is_generated_sent_by_email_and_ends_generation()
        {
            var phone = Choose(0);
            phone.Do("select VouchersListView 0");
            phone.Do("tap btnGenerateVoucher");
            Assert.IsType<VoucherMealsViewPage>(phone.Page);
            string id = Text(phone, "lblRef");
            Assert.Equal("No", Text(phone, "lblIsSent"));

            phone.Do("tap btnSendEmail");
            Assert.IsType<VoucherMealsSendPage>(phone.Page);
            Assert.Equal(new[] { "Anne Roy" }, phone.Find<Picker>("pContacts").Items);
            Assert.StartsWith("Here is the voucher for the group arriving ON ", phone.Find<Editor>("eSubject").Text);
            Assert.Contains("2 CHILDREN FROM 3 TO 11 YEARS SOLD\n6 ADULTS  SOLD\nCONSIDER 2 MORE FROM OUR STAFF\n8 TOTAL SOLD", phone.Find<Editor>("eBody").Text);
            phone.Do("type eSubject Lunch voucher " + id);
            phone.Do("tap btnSendEmail");
            Assert.Equal("Voucher sent successfully!", Alert(phone).Message);
            phone.Do("Ok");
            Assert.IsType<MenuPage>(phone.Page);
            string mail = "To: anne.roy@mapleleaf.example\nSubject: Lunch voucher " + id + "\n", file = "voucher_" + DateTime.Today.ToString("MMdd") + "_" + id + ".pdf";
            Assert.True(SpinWait.SpinUntil(() => backend.Log.Replace("\r", "").Contains(mail) && backend.Log.Contains(file), 5000), backend.Log);

            phone.Do("back");
            phone.Do("back");
            phone.Do("back");
            Assert.IsType<VoucherMealsSelectPage>(phone.Page);
            Assert.Contains(Vouchers(phone), v => v.ID_Voucher.ToString() == id && v.is_Definitive);
            phone.Do("tap btnGenerateUpdate");
            Assert.StartsWith("There is already a definitive voucher.", Alert(phone).Message);
        }

        /// <summary>A definitive voucher asked for when the backend can no longer be reached is reported and the loading goes.</summary>
        [Fact]
        public void A_definitive_voucher_that_cannot_reach_the_backend_is_reported_and_the_loading_hidden()
        {
            var gone = new Backend();
            Phone.Phone phone;
            try
            {
                phone = Choose(0, 1, gone);
                phone.Do("select VouchersListView 0");
            }
            finally { gone.Dispose(); }
            phone.Do("tap btnGenerateVoucher");
            Assert.Equal("Unexpected error.", Alert(phone).Message);
            phone.Do("Ok");
            Assert.Null(phone.Loading);
        }

        /// <summary>A provider without contacts that take vouchers: the page says so and sending is not possible.</summary>
        [Fact]
        public void Sending_without_a_contact_that_takes_vouchers_warns_and_keeps_send_off()
        {
            var phone = Choose(0, 2);   // Lakeview Grill: no contacts, voucher 2 of its dinner on T+13
            phone.Do("select VouchersListView 0");
            Open(phone, 2);
            phone.Do("tap btnSendEmail");
            Assert.IsType<VoucherMealsSendPage>(phone.Page);
            Assert.StartsWith("You can not sent the email because there are no contacts", Alert(phone).Message);
            phone.Do("Ok");
            Assert.Empty(phone.Find<Picker>("pContacts").Items);
            Assert.False(phone.Find<Button>("btnSendEmail").IsEnabled);
        }
    }
}

/*
 * Tests the pending-payments pages, and service calls made directly through RestWebApiService,
 * against the shared backend. NewPending prices lines with GetOptionalsPrices and passes them to
 * CreatePendingReference. PendingList opens the list page, Headers reads its grouped ItemsSource,
 * and Open expands a header and selects its row to reach the reference view. Tests that leave a
 * reference unpaid and uncanceled cancel it through the API at their end, so later tests read a
 * list without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppMobile.Models;
using AppMobile.RestWebService;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static AppMobile.Models.dao.ExchangeRate;

namespace AppMobile.Tests
{
    /// <summary>Menu -> "Pending payments": list, view, pay and cancel pending references, and the service calls no page makes.
    /// Each test makes its own pending references on booking 1003 (guide 1's tour starting T+3) as the sales flow does.</summary>
    [Collection("phone")]
    public class PendingTests
    {
        readonly Backend backend;
        readonly RestWebApiService api;
        /// <summary>
        /// Read once when the class is first used, so every test shares one "today" even if the run
        /// crosses midnight.
        /// </summary>
        static readonly DateTime T = DateTime.Today;

        public PendingTests(Backend backend) { this.backend = backend; api = new RestWebApiService(backend.Url); }

        /// <summary>Prices the lines and leaves them pending, as OptionalsByGuestSummaryPage's "Pending" does.</summary>
        async Task<int> NewPending(Currencies currency, int product, DateTime day, params (int guest, int age)[] guests)
        {
            // Each guest becomes one line of the same product and day, with its age sent for
            // pricing. Pricing always asks in currency code 124; the reference's own currency is
            // set on the sale below.
            var prices = await api.GetOptionalsPrices(guests.Select(g => new OptionalsModel { idProduct = product.ToString(), idGuest = g.guest.ToString(),
                serviceDate = day.ToString("yyyy-MM-dd"), age = g.age.ToString(), idCurrency = "124", idSaleType = "2" }).ToList());
            var sale = new ReferenceSales { idReferenceParent = 1003, currency = currency, idGuest = guests[0].guest, idStaff = 1, lOptionals = prices };
            // CreatePendingReference answers with the new reference id as text.
            return int.Parse(await api.CreatePendingReference("1", sale));
        }

        Phone.Phone PendingList()
        {
            var phone = backend.Open("PENDING PAYMENTS");
            Assert.IsType<PendingReferencesSelect>(phone.Page);
            return phone;
        }

        /// <summary>
        /// The source is grouped: each header is itself a collection of its expanded rows. Its
        /// Count is 0 when collapsed and 1 after a tap expands it.
        /// </summary>
        static List<PendingReferenceHeader> Headers(Phone.Phone phone) =>
            ((IEnumerable<PendingReferenceHeader>)phone.Find<ListView>("ReferencesListView").ItemsSource).ToList();

        /// <summary>Expands the reference's header and taps its row.</summary>
        static void Open(Phone.Phone phone, int id)
        {
            int g = Headers(phone).FindIndex(h => h.IDReference == id);
            phone.Do("tap ReferencesListView " + g);
            // The row's flat index is the number of rows under the headers above it. Collapsed
            // headers add 0, and any header left expanded adds its own rows.
            phone.Do("select ReferencesListView " + Headers(phone).Take(g).Sum(h => h.Count));
            Assert.Equal("Pending reference " + id, phone.Find<Label>("titleLabel").Text);
        }

        /// <summary>
        /// Fails unless the open dialog is an alert, then returns it so its message can be checked.
        /// </summary>
        static AlertArguments Alert(Phone.Phone phone) => Assert.IsType<AlertArguments>(phone.Dialog);

        /// <summary>Headers sort by first service date before reference number; each totals its services
        /// (price + guide + driver commission) in its own currency; header taps expand and collapse the guests row.</summary>
        [Fact]
        public async Task List_totals_each_reference_in_its_currency_sorts_by_date_and_opens_one()
        {
            // The USD reference is created first but starts a day later, so the CAD one must come
            // first in the list: date order wins over reference number.
            int usd = await NewPending(Currencies.USD, 13, T.AddDays(4), (6, 99), (8, 5));
            int cad = await NewPending(Currencies.CAD, 12, T.AddDays(3), (7, 99));
            var phone = PendingList();
            var ids = Headers(phone).Select(h => h.IDReference).ToList();
            Assert.True(ids.IndexOf(cad) >= 0 && ids.IndexOf(cad) < ids.IndexOf(usd));
            // The two guests' lines, 34 and 22 in the view below, add up to 56.
            Assert.Equal("Total: 56 USD", Headers(phone).Single(h => h.IDReference == usd).totalPriceText);
            Assert.Equal("Total: 75 CAD", Headers(phone).Single(h => h.IDReference == cad).totalPriceText);
            // Blank or empty search text must leave the list as it was.
            phone.Do("type searchBar  ");
            phone.Do("type searchBar ");
            Assert.Equal(ids, Headers(phone).Select(h => h.IDReference));
            phone.Do("search searchBar " + T.AddDays(3).ToString("yyyy-MM-dd"));
            Assert.Contains(Headers(phone), h => h.IDReference == cad);
            Assert.DoesNotContain(Headers(phone), h => h.IDReference == usd);
            phone.Do("type searchBar ");

            // A tap addresses a header by its position, which is its index in ids. The first tap
            // expands the header; the second collapses it.
            phone.Do("tap ReferencesListView " + ids.IndexOf(usd));
            Assert.Equal("John Smith\nEmma Smith", Headers(phone).Single(h => h.IDReference == usd).Single().Guests);
            phone.Do("tap ReferencesListView " + ids.IndexOf(usd));
            Assert.Empty(Headers(phone).Single(h => h.IDReference == usd));

            Open(phone, usd);
            // The view's source is grouped by product, and each product holds its passengers'
            // rows.
            var product = Assert.Single((IEnumerable<PendingReferenceByClientHeader>)phone.Find<ListView>("ReferencesListView").ItemsSource);
            Assert.Equal("Thousand Islands Cruise", product.ShortDescription);
            Assert.Equal(new[] { "John Smith Price: 34", "Emma Smith Price: 22" }, product.Select(r => r.FullName + " " + r.TotalPriceText));
            Assert.Equal("Total Price: 56 USD", phone.Find<Label>("totalPrice").Text);
            Assert.False(phone.Find<Button>("btnGuideTPV").IsEnabled);
            phone.Do("back");
            Open(phone, cad);
            Assert.True(phone.Find<Button>("btnGuideTPV").IsEnabled);
            // Cleanup, so later tests do not find these references among the pending ones.
            foreach (int id in new[] { usd, cad }) await api.CancelReference(1, id, false);
        }

        /// <summary>The view lists each product once with its own passengers, whatever the order of the reference's lines;
        /// the totals keep a price's cents.</summary>
        [Fact]
        public async Task View_lists_each_product_with_its_own_passengers()
        {
            // Tuples are product, day offset, guest and age. Product 12 comes first and last with
            // 13 in between, so the view must regroup the lines.
            var lines = new[] { (12, 3, 7, 99), (13, 4, 8, 5), (12, 3, 8, 5) }.Select(l => new OptionalsModel { idProduct = l.Item1.ToString(),
                serviceDate = T.AddDays(l.Item2).ToString("yyyy-MM-dd"), idGuest = l.Item3.ToString(), age = l.Item4.ToString(), idCurrency = "124", idSaleType = "2" }).ToList();
            var prices = await api.GetOptionalsPrices(lines);
            // Adding 0.5 to the first line is what gives the 149.5 total checked below.
            prices[0].price += 0.5;
            var sale = new ReferenceSales { idReferenceParent = 1003, currency = Currencies.CAD, idGuest = 7, idStaff = 1, lOptionals = prices };
            int id = int.Parse(await api.CreatePendingReference("1", sale));
            var phone = PendingList();
            Assert.Equal("Total: 149.5 CAD", Headers(phone).Single(h => h.IDReference == id).totalPriceText);
            Open(phone, id);
            Assert.Equal("Total Price: 149.5 CAD", phone.Find<Label>("totalPrice").Text);
            var products = (IEnumerable<PendingReferenceByClientHeader>)phone.Find<ListView>("ReferencesListView").ItemsSource;
            Assert.Equal(new[] { "CN Tower Dinner: Mary Smith, Emma Smith", "Thousand Islands Cruise: Emma Smith" },
                products.Select(p => p.ShortDescription + ": " + string.Join(", ", p.Select(r => r.FullName))).OrderBy(x => x));
            await api.CancelReference(1, id, false);
        }

        [Fact]
        public async Task Pay_pending_references_by_cash_and_by_guide_TPV()
        {
            // Runs the same pay flow once for each button. Every service of the paid reference
            // must then record payment type 1 for cash or 2 for guide TPV.
            foreach (var (button, paymentType) in new[] { ("btnCash", 1), ("btnGuideTPV", 2) })
            {
                int id = await NewPending(Currencies.CAD, 13, T.AddDays(4), (7, 99));
                var phone = PendingList();
                Open(phone, id);
                phone.Do("tap " + button);
                phone.Do("type emailEntry mary.smith@example.com");
                phone.Do("tap btnPay");
                // Confirms the payment dialog; the success alert follows.
                phone.Do("Yes");
                Assert.Equal("Successful confirmation!", Alert(phone).Message);
                phone.Do("Ok");
                Assert.IsType<PendingReferencesSelect>(phone.Page);
                Assert.DoesNotContain(Headers(phone), h => h.IDReference == id);
                Assert.All(JArray.Parse(await api.GetServices(id.ToString())), s => Assert.Equal(paymentType, (int)s["ID_Payment_Type"]));
            }
        }

        /// <summary>The fee comes as a JSON string (quotes stripped) in the reference's currency; "No" keeps the reference.</summary>
        [Fact]
        public async Task Cancel_shows_the_fee_cancels_on_yes_and_the_list_no_longer_has_it()
        {
            int id = await NewPending(Currencies.CAD, 12, T.AddDays(3), (8, 5));
            var phone = PendingList();
            Open(phone, id);
            phone.Do("tap btnCancel");
            Assert.Equal("Cancel this reservation has a cost of 4.60 CAD.  Are you sure?", Alert(phone).Message);
            // "No" must keep the view open and leave the reference pending on the backend, checked
            // straight through the service.
            phone.Do("No");
            Assert.IsType<PendingReferencesView>(phone.Page);
            Assert.Contains((await api.ReferencesSearchDT(1, "3", true)).Item2, r => r.ID_Reference == id);

            phone.Do("tap btnCancel");
            phone.Do("Yes");
            Assert.Equal("Successful cancel!", Alert(phone).Message);
            phone.Do("Ok");
            Assert.IsType<PendingReferencesSelect>(phone.Page);
            Assert.DoesNotContain(Headers(phone), h => h.IDReference == id);
        }

        [Fact]
        public async Task Cancel_of_a_reference_already_canceled_elsewhere_alerts_and_stays()
        {
            int id = await NewPending(Currencies.CAD, 12, T.AddDays(3), (8, 5));
            var phone = PendingList();
            Open(phone, id);
            // The reference is canceled behind the open view, so the page's cancel reaches a
            // reference that is no longer pending. The page must alert and stay on the view.
            await api.CancelReference(1, id, false);
            phone.Do("tap btnCancel");
            Assert.Equal("Unexpected error.", Alert(phone).Message);
            phone.Do("Ok");
            Assert.IsType<PendingReferencesView>(phone.Page);
        }

        /// <summary>InsertReference, InsertService, GetServices, UpdateReference, ChangeCurrencyReference, ConfirmReference and
        /// GenerateClient build a reference that then shows among the guide's pending ones.</summary>
        [Fact]
        public async Task Service_calls_no_page_makes_build_lock_reprice_and_confirm_a_reference()
        {
            var client = JObject.Parse(await api.GenerateClient("6"));
            // Two calls with the same argument return the same client id.
            Assert.Equal((int)client["ID_Client"], (int)JObject.Parse(await api.GenerateClient("6"))["ID_Client"]);
            int id = int.Parse(await api.InsertReference("Smith family", (int)client["ID_Client"], 1, 124, 1003, 2));
            string day = T.AddDays(4).ToString("yyyy-MM-dd");
            await api.InsertService(1, 124, id, 13, 99, day, 6);
            await api.InsertService(1, 124, id, 13, 5, day, 8);
            // The two services are priced by age; a reference built this way does not show as
            // pending yet.
            Assert.Equal(new[] { "38.00", "25.00" }, JArray.Parse(await api.GetServices(id.ToString())).Select(s => (string)s["Price"]));
            Assert.DoesNotContain(id, (await api.ReferencesSearchDT(1, "3", true)).Item2.Select(r => r.ID_Reference));

            // The "1" call answers with "locked", and the "2" call that follows answers with an
            // exception text.
            Assert.Contains("locked", await api.UpdateReference("1", id.ToString()));
            Assert.Contains("Exception", await api.UpdateReference("2", id.ToString()));
            // Moving the reference from code 124 to 840 reprices its services to a 56.00 total.
            Assert.Contains("total 56.00", await api.ChangeCurrencyReference(id.ToString(), "124", "840", "1"));
            Assert.Contains("confirmed", await api.ConfirmReference("1", id.ToString(), "Smith family", "", "", "", "", "", "", "", "", "1"));

            // Once confirmed, the reference is listed as pending with the new currency, the
            // generated client and the name given at insert.
            var pending = (await api.ReferencesSearchDT(1, "3", true)).Item2.Single(r => r.ID_Reference == id);
            Assert.Equal((Currencies.USD, (int)client["ID_Client"], "Smith family"), (pending.ID_Currency, pending.ID_Client, pending.Name));
            await api.CancelReference(1, id, false);
        }
    }
}

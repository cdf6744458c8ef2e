/*
 * Drives the guide sales report page on the phone object over the shared backend: its List,
 * Summary and By Product tabs, header sorts, pickers, date range and mail. Open seeds three sales
 * through the MakeSale endpoint the first time it runs, then opens the page. Rows turns the List
 * tab's cells into Row records through Cells. Amount rebuilds the expected
 * "price+commission=total" strings from those same rows, so every check compares the page with
 * what it shows itself rather than with fixed totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>Menu -> "Guide optionals": the guide's sales report (List, Summary, By Product tabs, mail) on the phone
    /// stand-in against BackendApi. Other tests sell too, so totals are checked against the rows the page shows.</summary>
    [Collection("phone")]
    public class GuideOptionalsTests
    {
        /// <summary>
        /// Static because xUnit makes a new instance for each test, so the seed sales are posted
        /// only once per process. Sell throws before the flag is set when a post fails, so a later
        /// Open posts all three again.
        /// </summary>
        static bool sold;
        readonly Backend backend;

        /// <summary>
        /// xUnit injects the backend, and every test of the "phone" collection shares it, so tests
        /// in the collection do not run in parallel with each other.
        /// </summary>
        public GuideOptionalsTests(Backend backend) { this.backend = backend; }

        /// <summary>One row of the List tab: #Ref, Optional, Guest, Type, "price+(commission) currency".</summary>
        record Row(int Ref, string Optional, string Guest, string Type, double Price, double Comm, string Currency)
        {
            /// <summary>
            /// Cash rows map to "Cash"; card rows take the word inside the parentheses, e.g. a Type
            /// of "TPV\n(AX)" gives "AX". A type with no bracketed word gives an empty string,
            /// because a failed Match has empty groups.
            /// </summary>
            public string Card => Type == "Cash" ? "Cash" : Regex.Match(Type, @"\((\w+)\)").Groups[1].Value;
        }

        /// <summary>
        /// Turns Row.Card into the name the By Product tab prints inside "TPV(...)". A card code
        /// outside these three throws KeyNotFoundException in that test.
        /// </summary>
        static readonly Dictionary<string, string> CardDesc = new() { ["VI"] = "Visa", ["MC"] = "MasterCard", ["AX"] = "American Express" };

        /// <summary>
        /// Asserts that no dialog or loading indicator is left, so every test starts on a settled
        /// GuideOptionalsPage.
        /// </summary>
        Phone.Phone Open()
        {
            // Sales of the kind the selling pages record, on booking 1003: USD by Amex terminal, CAD with cents by MasterCard, USD cash.
            if (!sold)
            {
                // Arguments are the currency code, payment type, card code (null for cash), the
                // cents added to price and commissions, then one (product, guest) pair per line;
                // this sale has two lines.
                Sell(840, 2, "3", 0, (13, 6), (13, 8));
                Sell(124, 2, "2", 0.25m, (13, 7));
                Sell(840, 1, null, 0, (13, 6));
                sold = true;
            }
            var phone = backend.Open("GUIDE OPTIONALS");
            Assert.IsType<GuideOptionalsPage>(phone.Page);
            Assert.Null(phone.Dialog);
            Assert.Null(phone.Loading);
            return phone;
        }

        /// <summary>
        /// Every line is dated today with price 38 + cents, guide commission 4 + cents and driver
        /// commission 2. The sale's own guest is the first line's guest, so lines must not be
        /// empty. The anonymous object is serialized by System.Text.Json, so property names go out
        /// exactly as written.
        /// </summary>
        void Sell(int currency, int paymentType, string card, decimal cents, params (int product, int guest)[] lines)
        {
            var body = new
            {
                idReferenceParent = 1003, idContact = "1", idSaleCurrency = currency, idSaleType = 2, idGuest = lines[0].guest, idActivityPaymentType = paymentType,
                creditCardType = card, idCountry = 2, email = "",
                lOptionals = lines.Select(l => new { idProduct = l.product, idGuest = l.guest, serviceDate = DateTime.Today.ToString("yyyy-MM-dd"), price = 38 + cents, guideCommission = 4 + cents, driverCommission = 2 })
            };
            using var http = new HttpClient();
            // .Result blocks the synchronous test until the post completes, and the assertion
            // message carries the response body so a rejected sale shows the backend's reason.
            var res = http.PostAsync(backend.Url + "api/reference/MakeSale", new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result;
            Assert.True(res.IsSuccessStatusCode, res.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The label texts of each cell of a list, in column order.</summary>
        static List<string[]> Cells(ListView list) => Enumerable.Range(0, list.TemplatedItems.Count)
            .Select(i => ((Grid)((ViewCell)list.TemplatedItems[i]).View).Children.Select(s => ((Label)((StackLayout)s).Children[0]).Text ?? "").ToArray()).ToList();

        /// <summary>
        /// The fifth cell, such as "45+(5) CAD", splits into price 45, commission 5 and currency
        /// CAD. It is parsed with the invariant culture, so a "." decimal point reads the same
        /// under any machine locale. A cell that does not match leaves empty groups, and
        /// double.Parse then throws.
        /// </summary>
        static List<Row> Rows(Phone.Phone phone) => Cells(phone.Find<ListView>("OptionalsListView")).Select(c =>
        {
            var m = Regex.Match(c[4], @"^(.+)\+\((.+)\) (\w+)$");
            return new Row(int.Parse(c[0]), c[1], c[2], c[3], double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), m.Groups[3].Value);
        }).ToList();

        /// <summary>"price+commission{sep}total" over the rows in a currency (cents kept), "-" when it totals 0.</summary>
        static string Amount(IEnumerable<Row> rows, string currency, string sep)
        {
            var r = rows.Where(x => x.Currency == currency).ToList();
            // Sums in decimal so the cents add exactly; two rows at 38.25 and 4.25 give 76.50 and
            // 8.50.
            decimal p = r.Sum(x => (decimal)x.Price), c = r.Sum(x => (decimal)x.Comm);
            // With sep " = ", one row of 45 and 5 gives "45+5 = 50". No rows in that currency, or
            // rows that sum to zero, give "-".
            return p + c == 0 ? "-" : p + "+" + c + sep + (p + c);
        }

        [Fact]
        public void List_shows_the_guides_sales_and_the_pickers_filter_them()
        {
            var phone = Open();
            var all = Rows(phone);
            Assert.Equal("Optionals sold by Laura Martin", phone.Find<Label>("titleLabel").Text);
            // These rows are fixed expectations on data already in the backend; the test does not
            // create them.
            Assert.Contains(all, r => r.Ref == 7001 && r.Guest == "Ana Lopez" && r.Type == "Cash" && r.Price == 45 && r.Comm == 5 && r.Currency == "CAD");
            Assert.Contains(all, r => r.Ref == 7002 && r.Guest == "Lucas Ruiz" && r.Type == "TPV\n(VI)" && r.Price == 40);
            Assert.Contains(all, r => r.Guest == "Emma Smith" && r.Type == "TPV\n(AX)" && r.Price == 29 && r.Comm == 3 && r.Currency == "USD");
            Assert.DoesNotContain(all, r => r.Ref == 7003); // still awaiting payment

            var optional = phone.Find<Picker>("OptionalPicker");
            var type = phone.Find<Picker>("TypePicker");
            // The optional picker keeps first-appearance order after "All", but the type picker is
            // sorted as a whole, with "All" sorted in among the types.
            Assert.Equal(new[] { "All" }.Concat(all.Select(r => r.Optional).Distinct()), optional.Items);
            Assert.Equal(new[] { "All" }.Concat(all.Select(r => r.Type).Distinct()).OrderBy(x => x), type.Items);

            // Pickers are driven by index, looked up in their own items, so item order does not
            // matter. The two filters combine, as the next step shows.
            phone.Do("pick TypePicker " + type.Items.IndexOf("Cash"));
            Assert.Equal(all.Where(r => r.Type == "Cash"), Rows(phone));
            phone.Do("pick OptionalPicker " + optional.Items.IndexOf("Thousand Islands Cruise"));
            var both = Rows(phone);
            Assert.Equal(all.Where(r => r.Type == "Cash" && r.Optional == "Thousand Islands Cruise"), both);
            Assert.Contains(both, r => r.Guest == "John Smith" && r.Currency == "USD");
            // Index 0 is "All". It clears only this picker's filter; the optional filter still
            // applies.
            phone.Do("pick TypePicker 0");
            Assert.Equal(all.Where(r => r.Optional == "Thousand Islands Cruise"), Rows(phone));
            phone.Do("pick OptionalPicker 0");
            Assert.Equal(all, Rows(phone));
        }

        [Fact]
        public void Header_taps_sort_each_column_up_then_down_and_keep_each_columns_turn()
        {
            var phone = Open();
            var all = Rows(phone);
            phone.Do("tap lblHeaderGuest");
            // Only the sorted column is compared, because rows that tie on it may come back in any
            // order.
            Assert.Equal(all.OrderBy(r => r.Guest).Select(r => r.Guest), Rows(phone).Select(r => r.Guest));
            phone.Do("tap lblHeaderReference");
            Assert.Equal(all.OrderBy(r => r.Ref).Select(r => r.Ref), Rows(phone).Select(r => r.Ref));
            // A second tap on Guest sorts it descending even though Reference was tapped in
            // between, so each column keeps its own direction.
            phone.Do("tap lblHeaderGuest");
            Assert.Equal(all.OrderByDescending(r => r.Guest).Select(r => r.Guest), Rows(phone).Select(r => r.Guest));
            phone.Do("tap lblHeaderReference");
            Assert.Equal(all.OrderByDescending(r => r.Ref).Select(r => r.Ref), Rows(phone).Select(r => r.Ref));
            phone.Do("tap lblHeaderOptional");
            Assert.Equal(all.OrderBy(r => r.Optional).Select(r => r.Optional), Rows(phone).Select(r => r.Optional));
            phone.Do("tap lblHeaderType");
            Assert.Equal(all.OrderBy(r => r.Type).Select(r => r.Type), Rows(phone).Select(r => r.Type));

            // A sort works on the filtered rows; a new filter starts again from the load order.
            phone.Do("pick TypePicker " + phone.Find<Picker>("TypePicker").Items.IndexOf("Cash"));
            // Every row is Cash, so this sort cannot move anything. Comparing Refs with the
            // filtered load order therefore shows that picking a filter dropped the earlier sorts.
            phone.Do("tap lblHeaderType");
            Assert.Equal(all.Where(r => r.Type == "Cash").Select(r => r.Ref), Rows(phone).Select(r => r.Ref));
            // Reference was tapped twice before, so its third tap sorts ascending again.
            phone.Do("tap lblHeaderReference");
            Assert.Equal(all.Where(r => r.Type == "Cash").OrderBy(r => r.Ref), Rows(phone));
        }

        [Fact]
        public void Summary_totals_cash_and_each_card_per_currency_from_the_rows_shown()
        {
            var phone = Open();
            var all = Rows(phone);
            phone.Do("tab 1");
            var grid = phone.Find<Grid>("gridSummary");
            // The two arrays run in parallel: index i gives the card code for Row.Card, the label
            // name part, and grid row i + 1.
            string[] cards = { "Cash", "VI", "MC", "AX" }, names = { "Cash", "TPVVisa", "TPVMaster", "TPVAmex" };
            for (int i = 0; i < 4; i++)
            {
                var rows = all.Where(r => r.Card == cards[i]).ToList();
                // Per-card labels use " = " with spaces; the totals below use "=" without them.
                string cad = Amount(rows, "CAD", " = "), usd = Amount(rows, "USD", " = ");
                Assert.Equal(cad, phone.Find<Label>("lbl" + names[i] + "CAD").Text);
                Assert.Equal(usd, phone.Find<Label>("lbl" + names[i] + "USD").Text);
                // A card's row has height 0 exactly when both of its currencies show "-", so cards
                // with no sales are hidden.
                Assert.Equal(cad == "-" && usd == "-", grid.RowDefinitions[i + 1].Height.Value == 0);
            }
            Assert.Equal(Amount(all, "CAD", "="), phone.Find<Label>("lblTotalCAD").Text);
            Assert.Equal(Amount(all, "USD", "="), phone.Find<Label>("lblTotalUSD").Text);
            // Open's Amex USD and MasterCard CAD sales mean these two labels can never be "-",
            // whatever the other tests sold.
            Assert.NotEqual("-", phone.Find<Label>("lblTPVAmexUSD").Text);
            Assert.NotEqual("-", phone.Find<Label>("lblTPVMasterCAD").Text);
            // Columns 1 and 2 keep a width here; the date-range test shows column 1 collapsing for
            // a range with one cash USD sale.
            Assert.True(grid.ColumnDefinitions[1].Width.Value > 0 && grid.ColumnDefinitions[2].Width.Value > 0);
        }

        [Fact]
        public void By_product_has_a_line_per_payment_type_under_All_and_ends_with_the_total()
        {
            var phone = Open();
            var all = Rows(phone);
            phone.Do("tab 2");
            var cells = Cells(phone.Find<ListView>("OptionalsListViewBP"));
            var products = all.Select(r => r.Optional).Distinct().ToList();
            // There is one cell per distinct optional, in first-appearance order, and then a final
            // TOTAL cell.
            Assert.Equal(products.Append("TOTAL"), cells.Select(c => c[0]));
            foreach (var (product, cell) in products.Zip(cells))
            {
                var mine = all.Where(r => r.Optional == product).ToList();
                // Each column of a product cell stacks newline-joined lines: an All line for every
                // row, then one per payment kind, sorted by name. A product with one cash and one
                // Amex sale reads "All\nCash\nTPV(American Express)" with counts "2\n1\n1".
                var lines = new[] { ("All", mine) }.Concat(mine.GroupBy(r => r.Card == "Cash" ? "Cash" : "TPV(" + CardDesc[r.Card] + ")")
                    .Select(g => (g.Key, g.ToList())).OrderBy(g => g.Key)).ToList();
                Assert.Equal(string.Join("\n", lines.Select(l => l.Item1)), cell[1]);
                Assert.Equal(string.Join("\n", lines.Select(l => l.Item2.Count)), cell[2]);
                Assert.Equal(string.Join("\n", lines.Select(l => Amount(l.Item2, "CAD", "="))), cell[3]);
                Assert.Equal(string.Join("\n", lines.Select(l => Amount(l.Item2, "USD", "="))), cell[4]);
            }
            // The TOTAL cell's non-empty cells must repeat the Summary tab's total labels, read
            // while the By Product tab is shown.
            Assert.Equal(new[] { phone.Find<Label>("lblTotalCAD").Text, phone.Find<Label>("lblTotalUSD").Text }, cells.Last().Skip(1).Where(t => t != ""));
            // The Amex and MasterCard sales that Open posts for product 13 meet here, sorted one
            // under the other.
            Assert.Contains("TPV(American Express)\nTPV(MasterCard)", cells[products.IndexOf("Thousand Islands Cruise")][1]);
        }

        /// <summary>A new From date moves To a week on and searches that range: its sales, the summary rows and columns it
        /// has (those an earlier range hid show again) and the mail of that range.</summary>
        [Fact]
        public void A_new_date_range_lists_sums_and_mails_the_sales_of_that_range()
        {
            var phone = Open();
            var week = Rows(phone);
            var grid = phone.Find<Grid>("gridSummary");
            // To moves to from + 7, so the range runs from 12 to 5 days back; it holds one sale, a
            // cash USD sale.
            var from = DateTime.Today.AddDays(-12);
            phone.Do("date datePickerFrom " + from.ToString("yyyy-MM-dd"));
            var sale = Assert.Single(Rows(phone));
            Assert.Equal((7004, "Cash", "USD"), (sale.Ref, sale.Type, sale.Currency));
            // Only the Cash row keeps its height of 25; the three card rows collapse to 0.
            Assert.Equal(new[] { 25d, 0, 0, 0 }, grid.RowDefinitions.Skip(1).Take(4).Select(r => r.Height.Value));
            Assert.Equal(0, grid.ColumnDefinitions[1].Width.Value);
            phone.Do("tap btnMail");
            string mail = "Optionals sold by Laura Martin from " + from.ToString("yyyy-MM-dd") + " to " + from.AddDays(7).ToString("yyyy-MM-dd");
            // SpinUntil polls the backend log for up to 5 seconds, because the mail may be logged
            // after the tap returns. The whole log becomes the failure message.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => backend.Log.Contains(mail), 5000), backend.Log);

            // Starting yesterday restores the default range. Its rows must equal those the test
            // opened with, and the row and column hidden for the earlier range show again.
            phone.Do("date datePickerFrom " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.Equal(week, Rows(phone));
            Assert.True(grid.RowDefinitions[2].Height.Value > 0 && grid.ColumnDefinitions[1].Width.Value > 0);
        }

        [Fact]
        public void Mail_button_and_all_info_tap_send_the_report_to_the_guide()
        {
            var phone = Open();
            // The log keeps mails from earlier tests, so the test counts report subjects against
            // the number seen before its own taps.
            int Sent() => Regex.Matches(backend.Log, "Subject: Guide sales report").Count;
            int before = Sent();
            phone.Do("tap btnMail");
            Assert.Null(phone.Dialog);
            Assert.Null(phone.Loading);
            phone.Do("tap lblMailAll");
            Assert.Null(phone.Dialog);
            // Polls every 50 ms for up to 5 seconds until both mails appear, then requires exactly
            // two new ones.
            for (var until = DateTime.UtcNow.AddSeconds(5); Sent() < before + 2 && DateTime.UtcNow < until;) System.Threading.Thread.Sleep(50);
            Assert.Equal(before + 2, Sent());
            // The default range starts yesterday and runs a week on.
            var from = DateTime.Today.AddDays(-1);
            Assert.Contains("To: laura.martin@guides.example", backend.Log);
            Assert.Contains("Optionals sold by Laura Martin from " + from.ToString("yyyy-MM-dd") + " to " + from.AddDays(7).ToString("yyyy-MM-dd"), backend.Log);
        }
    }
}

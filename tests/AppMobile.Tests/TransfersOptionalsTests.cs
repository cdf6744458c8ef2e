using System;
using System.Collections.Generic;
using System.Linq;
using AppMobile.Models;
using Xamarin.Forms;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>Menu -> "Transfers" and Menu -> "Optionals": guide 1's departures EC8 (T), OQ6 (T+3) and TW2 (T+12, no bookings).
    /// Transfers are fixed data; optionals sold by other tests may add rows, so those asserts hold whatever was sold.</summary>
    [Collection("phone")]
    public class TransfersOptionalsTests
    {
        readonly Backend backend;
        static readonly DateTime T = DateTime.Today;

        public TransfersOptionalsTests(Backend backend) { this.backend = backend; }

        Phone.Phone Open(string menuButton)
        {
            var phone = backend.Open(menuButton);
            Assert.Null(phone.Dialog);
            return phone;
        }

        static string[] Dates(string all) => new[] { all, Dep(0, "EC8 Eastern Canada"), Dep(3, "OQ6 Ontario and Quebec"), Dep(12, "TW2 Toronto Weekend") };
        static string Dep(int day, string name) => T.AddDays(day).ToString("yyyy-MM-dd") + " " + name;
        static string Pickup(int day, string time) { var d = T.AddDays(day); return d.Year + "/" + d.Month + "/" + d.Day + "\n" + time; }
        static List<TransfersList> Transfers(Phone.Phone phone, string list) => ((IEnumerable<TransfersList>)phone.Find<ListView>(list).ItemsSource).ToList();
        static List<OptionalsHeader> Optionals(Phone.Phone phone) => ((IEnumerable<OptionalsHeader>)phone.Find<ListView>("OptionalsListView").ItemsSource).ToList();

        /// <summary>IN groups transfers by pickup time and route (bookings 1001 and 1002 share one), a header tap shows its
        /// transfers; OUT holds the guests without an OUT transfer ("NO TRANSFER OUT", first) while IN leaves its own out;
        /// each date of the picker narrows both tabs; a departure without transfers shows the empty title.</summary>
        [Fact]
        public void Transfers_IN_and_OUT_of_the_guide_departures()
        {
            var phone = Open("TRANSFERS");
            Assert.Equal(Dates("Combine All Dates"), phone.Find<Picker>("datePickerIn").Items);
            Assert.Equal(new[] { (Pickup(0, "10:30"), "Toronto Pearson Airport -> Harbour View Hotel", "5\nGuests"), (Pickup(3, "12:00"), "Toronto Pearson Airport -> Harbour View Hotel", "3\nGuests") },
                Transfers(phone, "TransferInListView").Select(g => (g.cabeceraDT, g.cabeceraFT, g.cabeceraNG)));
            phone.Do("tap TransferInListView 0");
            var rows = Transfers(phone, "TransferInListView")[0];
            Assert.Equal(new[] { (1001, "Air Canada", "Ruiz, Carlos\nRuiz, Elena\nRuiz, Lucas"), (1002, "Air Canada", "Lopez, Ana\nPerez, Jorge") },
                rows.Select(r => (r.IDReference, r.CompanyFlight, r.Names)));
            Assert.Empty(Transfers(phone, "TransferInListView")[1]);

            phone.Do("tab 1");
            Assert.Equal(new[] { ("-", "NO TRANSFER OUT", "5\nGuests"), (Pickup(7, "14:30"), "Old Town Inn -> Jean Lesage Airport", "3\nGuests") },
                Transfers(phone, "TransferOutListView").Select(g => (g.cabeceraDT, g.cabeceraFT, g.cabeceraNG)));
            phone.Do("tap TransferOutListView 1");
            Assert.Equal("Air Transat\n(18:00)", Assert.Single(Transfers(phone, "TransferOutListView")[1]).CompanyFlightAndTime);

            phone.Do("pick datePickerOut 2");
            Assert.Equal("3\nGuests", Assert.Single(Transfers(phone, "TransferOutListView")).cabeceraNG);
            phone.Do("tab 0");
            Assert.Equal(2, phone.Find<Picker>("datePickerIn").SelectedIndex);
            Assert.Equal(Pickup(3, "12:00"), Assert.Single(Transfers(phone, "TransferInListView")).cabeceraDT);

            phone.Do("pick datePickerIn 3");
            Assert.Equal("There are no transfers of circuits with start date on", phone.Find<Label>("titleLabelIn").Text);
            Assert.Empty(Transfers(phone, "TransferInListView"));
            Assert.Empty(Transfers(phone, "TransferOutListView"));
            Assert.Null(phone.Dialog);
        }

        /// <summary>A search keeps the groups whose guests, company or reference match, and a header tap then opens the
        /// group at that position of the filtered list.</summary>
        [Fact]
        public void Transfers_search_then_header_tap_opens_the_matching_group()
        {
            var phone = Open("TRANSFERS");
            phone.Do("search searchBarIn smith");
            phone.Do("tap TransferInListView 0");
            Assert.Equal(1003, Assert.Single(Assert.Single(Transfers(phone, "TransferInListView"))).IDReference);
            phone.Do("search searchBarIn air canada");
            Assert.Equal(Pickup(0, "10:30"), Assert.Single(Transfers(phone, "TransferInListView")).cabeceraDT);
            phone.Do("search searchBarIn nobody");
            Assert.Equal("There are no transfers for that search", phone.Find<Label>("titleLabelIn").Text);
        }

        /// <summary>One header per optional over the chosen departures, its circuit codes counted and sorted; a tap shows the
        /// sales and prebooked rows (reference, parent, seller's initials or "Regular", card); each date narrows the list
        /// and a departure with nothing sold shows the empty title.</summary>
        [Fact]
        public void Optionals_of_the_departures_grouped_by_optional()
        {
            var phone = Open("OPTIONALS");
            Assert.Equal(Dates("All Dates"), phone.Find<Picker>("datePicker").Items);
            Assert.Equal("Optionals of the departure", phone.Find<Label>("titleLabel").Text);
            var names = Optionals(phone).Select(h => h.ShortDescription).ToList();
            Assert.Contains("CN Tower Dinner", names);
            int room = names.IndexOf("Single Room Supplement"), cn = names.IndexOf("CN Tower Dinner");
            Assert.Matches(@"^EC8: \d+\nOQ6: 1$", Optionals(phone)[room].CodesCircuit);

            phone.Do("tap OptionalsListView " + room);
            phone.Do("tap OptionalsListView " + cn);
            var rooms = Optionals(phone)[room];
            Assert.Contains(rooms, r => (r.CircuitCode, r.Reference, r.Names, r.IsRegular) == ("EC8", "1002", "Lopez, Ana", "Regular"));
            Assert.Equal(("OQ6", "1003", "Smith, John"), rooms.Select(r => (r.CircuitCode, r.Reference, r.Names)).Last());
            var sale = Optionals(phone)[cn].Single(r => r.Reference == "7002\n(1001)");
            Assert.Equal(("ML", "VI", "Ruiz, Carlos\nRuiz, Elena\nRuiz, Lucas"), (sale.IsRegular, sale.CardCode, sale.Names));

            phone.Do("pick datePicker 2");
            Assert.All(Optionals(phone), h => Assert.All(h.CodesCircuit.Split('\n'), c => Assert.StartsWith("OQ6: ", c)));
            Assert.Equal("Rooms: 1", Optionals(phone).Single(h => h.ShortDescription == "Single Room Supplement").GuestsOrRoomsText);

            phone.Do("pick datePicker 3");
            Assert.Equal("There are not optionals at", phone.Find<Label>("titleLabel").Text);
            Assert.Empty(Optionals(phone));
            Assert.Null(phone.Dialog);
        }

        /// <summary>Header counts: room products (types 6-8) count one room per row, the others one guest per name; the
        /// circuit codes count every row once.</summary>
        [Fact]
        public void Optionals_headers_count_rooms_per_row_and_guests_per_name()
        {
            var phone = Open("OPTIONALS");
            for (int i = 0; i < Optionals(phone).Count; i++) phone.Do("tap OptionalsListView " + i);
            Assert.All(Optionals(phone), h => Assert.Equal(h.ShortDescription == "Single Room Supplement" ? "Rooms: " + h.Count
                : "Guests: " + h.Sum(r => r.Names.Split('\n').Length), h.GuestsOrRoomsText));
            Assert.All(Optionals(phone), h => Assert.Equal(h.Count, h.CodesList.Sum(c => c.Item2)));
        }
    }
}

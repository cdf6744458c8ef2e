using System;
using System.Collections.Generic;
using System.Linq;
using AppMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>Menu -> "Scan bags": guide 1's hotels of a date and the bag scanning of one hotel. A bag code is the bag's id
    /// (guests 1-5: 5001-5005, guests 6-8: 5006-5008). Only these tests touch bags; each unchecks what it scanned.</summary>
    [Collection("phone")]
    public class HotelsBagsTests
    {
        readonly Backend backend;
        static readonly DateTime T = DateTime.Today;

        public HotelsBagsTests(Backend backend) { this.backend = backend; }

        /// <summary>HotelsPage on day T+days.</summary>
        Phone.Phone Hotels(int days)
        {
            var phone = backend.Open("SCAN BAGS");
            phone.Do("date datePicker " + T.AddDays(days).ToString("yyyy-MM-dd"));
            Assert.IsType<HotelsPage>(phone.Page);
            return phone;
        }

        static List<Hotel> List(Phone.Phone phone) => ((IEnumerable<Hotel>)phone.Find<ListView>("HotelListView").ItemsSource).ToList();
        static List<HotelGuest> Guests(Phone.Phone phone) => ((IEnumerable<HotelGuest>)phone.Find<ListView>("GuestListView").ItemsSource).ToList();

        static void OpenHotel(Phone.Phone phone, string name)
        {
            phone.Do("select HotelListView " + List(phone).FindIndex(h => h.Name == name));
            Assert.IsType<MainPage>(phone.Page);
        }

        /// <summary>Scans a code and returns the popup shown (title, message, icon), closing it with "Ok".</summary>
        static (string, string, string) Scan(Phone.Phone phone, string code, bool keepScanning = false)
        {
            if (!(phone.Page is ZXingScannerPage)) phone.Do("tap ScanButton");
            Assert.IsType<ZXingScannerPage>(phone.Page);
            phone.Do("scan " + code);
            Assert.IsType<MainPage>(phone.Page);
            string p = phone.Page.FindByName<View>("PopupLayout").IsVisible ? "Popup" : "ErrorPopup";
            Assert.True(phone.Page.FindByName<View>(p + "Layout").IsVisible);
            var shown = (phone.Page.FindByName<Label>(p + "Title").Text, phone.Page.FindByName<Label>(p + "Msg").Text, ((FileImageSource)phone.Page.FindByName<Image>(p + "Icon").Source).File);
            phone.Do(keepScanning ? "tap Keep scanning" : "tap Ok");
            return shown;
        }

        /// <summary>Taps guest i's icon and answers Yes, then Ok to the confirmation.</summary>
        static void TapIcon(Phone.Phone phone, int i)
        {
            phone.Do($"tap GuestListView [{i}]");
            Assert.StartsWith("Do you want to " + (Guests(phone)[i].Checked == 0 ? "add" : "remove"), Assert.IsType<AlertArguments>(phone.Dialog).Message);
            phone.Do("Yes");
            phone.Do("Ok");
        }

        /// <summary>Each date lists its hotels (in, out or staying) with checked/total guests; a date without hotels says so;
        /// a hotel opens its guests with room and bag.</summary>
        [Fact]
        public void Hotels_of_a_date_open_their_guests()
        {
            var phone = Hotels(0);
            Assert.Equal(new[] { ("Harbour View Hotel", "IN", 5) }, List(phone).Select(h => (h.Name, h.Type, h.TotalGuests)));
            phone.Do("date datePicker " + T.AddDays(3).ToString("yyyy-MM-dd"));
            Assert.Equal(new[] { ("Old Town Inn", "STAY", 0, 5), ("Harbour View Hotel", "IN", 0, 3) }, List(phone).Select(h => (h.Name, h.Type, h.CheckedGuests, h.TotalGuests)));
            Assert.Equal("Welcome Laura\nAvailable hotels at", phone.Find<Label>("welcomeLabel").Text);
            phone.Do("date datePicker " + T.AddDays(30).ToString("yyyy-MM-dd"));
            Assert.Empty(List(phone));
            Assert.Equal("Welcome Laura\nThere are not available hotels at", phone.Find<Label>("welcomeLabel").Text);

            phone.Do("date datePicker " + T.AddDays(3).ToString("yyyy-MM-dd"));
            OpenHotel(phone, "Harbour View Hotel");
            Assert.Equal("Harbour View Hotel  0/3", phone.Page.Title);
            Assert.Equal(new[] { ("Smith, John\n(Bag 1)", "Double", 210, "check.png"), ("Smith, Mary\n(Bag 2)", "Double", 210, "check.png"), ("Smith, Emma\n(Bag 3)", "Double", 210, "check.png") },
                Guests(phone).Select(g => (g.CompleteName, g.RoomTypeDesc, g.RoomNumber, g.Img)));
            Assert.Null(phone.Dialog);
        }

        /// <summary>Two bags scanned at one of the day's two hotels count there only (also after a reload from the server);
        /// tapping their icons unchecks them again.</summary>
        [Fact]
        public void Bags_scanned_count_per_hotel_and_icons_uncheck_them()
        {
            var phone = Hotels(2);
            Assert.Equal(new[] { ("Harbour View Hotel", "OUT"), ("Old Town Inn", "IN") }, List(phone).Select(h => (h.Name, h.Type)));
            OpenHotel(phone, "Old Town Inn");
            Assert.Equal("SUCCESS", Scan(phone, "5001").Item1);
            Assert.Equal("SUCCESS", Scan(phone, "5002").Item1);
            Assert.Equal("Old Town Inn  2/5", phone.Page.Title);
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, Guests(phone).Select(g => g.Checked));

            phone.Do("back");
            Assert.Equal(new[] { 0, 2 }, List(phone).Select(h => h.CheckedGuests));
            OpenHotel(phone, "Old Town Inn");
            Assert.Equal(new[] { "uncheck.png", "uncheck.png", "check.png" }, Guests(phone).Take(3).Select(g => g.Img));
            TapIcon(phone, 0);
            TapIcon(phone, 1);
            Assert.Equal("Old Town Inn  0/5", phone.Page.Title);
            phone.Do("back");
            Assert.Equal(new[] { 0, 0 }, List(phone).Select(h => h.CheckedGuests));

            OpenHotel(phone, "Harbour View Hotel");
            TapIcon(phone, 4);
            Assert.Equal("Harbour View Hotel  1/5", phone.Page.Title);
            TapIcon(phone, 4);
            Assert.Equal("Harbour View Hotel  0/5", phone.Page.Title);
            Assert.Null(phone.Dialog);
        }

        /// <summary>The popup follows the code: a new bag of this hotel succeeds, the same bag again warns, a bag of another
        /// hotel of the day names that hotel, an unknown number or a code that is no number is refused.</summary>
        [Fact]
        public void Scan_popup_follows_the_bag_code()
        {
            var phone = Hotels(3);
            OpenHotel(phone, "Old Town Inn");
            var ok = Scan(phone, "5003", keepScanning: true);
            Assert.Equal(("SUCCESS", "success.png"), (ok.Item1, ok.Item3));
            Assert.Contains("Guest: Ruiz, Lucas\n(Bag 3)\nHotel: Old Town Inn\nRoom type: Double\nRoom number: 101", ok.Item2);
            var again = Scan(phone, "5003");
            Assert.Equal(("WARNING", "warning.png"), (again.Item1, again.Item3));
            Assert.StartsWith("This luggage has already been scanned.", again.Item2);
            Assert.Equal(("ERROR", "This luggage does not correspond with the selected hotel.\nIt correspond with the hotel Harbour View Hotel", "error.png"), Scan(phone, "5006"));
            Assert.Equal(("ERROR", "This luggage does not correspond with the selected hotel.", "error.png"), Scan(phone, "5099"));
            Assert.Equal(("ERROR", "This luggage does not correspond with the selected hotel.", "error.png"), Scan(phone, "BAG-5004"));
            Assert.Equal("Old Town Inn  1/5", phone.Page.Title);

            TapIcon(phone, 2);
            Assert.Equal("Old Town Inn  0/5", phone.Page.Title);
            Assert.Null(phone.Dialog);
        }
    }
}

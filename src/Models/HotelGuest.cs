/*
 * Hotel guest row for a list. The constructor copies its eight arguments and builds a display name
 * that includes the bag number. It also maps the Checked flag to a row color and image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class HotelGuest
	{
		public int ID_Guest { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string CompleteName { get; set; }
		public string RoomTypeDesc { get; set; }
		public int RoomNumber { get; set; }
		public int BagNumber { get; set; }
		public int ID_Bag { get; set; }
		public string Img { get; set; }
		public string Color { get; set; }
		public int Checked { get; set; }

		public HotelGuest(int ID_Guest, string FirstName, string LastName, string RoomTypeDesc, int RoomNumber, int BagNumber, int ID_Bag, int Checked)
		{
			this.ID_Guest = ID_Guest;
			this.FirstName = FirstName;
			this.LastName = LastName;
			this.RoomTypeDesc = RoomTypeDesc;
			this.RoomNumber = RoomNumber;
			this.BagNumber = BagNumber;
			this.ID_Bag = ID_Bag;
			this.Checked = Checked;

			// Example: LastName "Last", FirstName "First", BagNumber 3 give "Last, First\n(Bag
			// 3)". This is computed once, so later name changes do not update it.
			this.CompleteName = LastName + ", " + FirstName + "\n(Bag " + BagNumber + ")";
			// Only 0 gives "White" with check.png. Any other value, such as 1, gives "#9FF781"
			// with uncheck.png, so the image shown is the opposite of the current state.
			if (Checked == 0)
			{
				this.Color = "White";
				this.Img = "check.png";
			}
			else
			{
				this.Color = "#9FF781";
				this.Img = "uncheck.png";
			}				
		}
	}
}

/*
 * Transfer row for display. The constructor copies the arguments, then reformats the guest list
 * into one guest per line. It builds header and flight texts, and the ID value decides whether
 * date and time appear or "-" is used.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class TransferDetails
	{
		public int IDReference { get; set; }
		public int ID_Transfer { get; set; }
		public DateTime FH_Arrival_Departure { get; set; }
		public bool canceled { get; set; }
		public DateTime FH_Pickup { get; set; }
		public DateTime Pickup_Date { get; set; }
		public string CompanyFlight { get; set; }
		public int ID_Transfer_Type { get; set; }
		public string Transfer_Type_Short { get; set; }
		public string transfFromCity { get; set; }
		public string transfFROM { get; set; }
		public string transftocity { get; set; }
		public string transfTo { get; set; }
		public string Names { get; set; }
		public int Num_Of_Guests { get; set; }
		public string Comments { get; set; }
		public string provider { get; set; }
		public string vehicle { get; set; }
		public string driver { get; set; }
		public string HeaderDT { get; set; }
		public string HeaderFT { get; set; }
		public string Header { get; set; }
		public string CompanyFlightAndTime { get; set; }
		public string FormatedGuests { get; set; }

		/// <summary>
		/// The pickupDate argument is accepted but not stored, so Pickup_Date keeps its default
		/// value.
		/// </summary>
		public TransferDetails(int idReference, int idTransfer, DateTime arrivalDeparture, bool canceled, DateTime pickup, DateTime pickupDate, string company, int transferType, string transferTypeShort, string fromCity, string from, string toCity, string to, string guests, int numOfGuests, string comments, string provider, string vehicle, string driver)
		{
			try
			{
				this.IDReference = idReference;
				this.ID_Transfer = idTransfer;
				this.FH_Arrival_Departure = arrivalDeparture;
				this.canceled = canceled;
				this.FH_Pickup = pickup;
				this.CompanyFlight = company;
				this.ID_Transfer_Type = transferType;
				this.Transfer_Type_Short = transferTypeShort;
				this.transfFromCity = fromCity;
				this.transfFROM = from;
				this.transftocity = toCity;
				this.transfTo = to;
				// Example: "A,B;C,D" becomes "A, B\nC, D". A null guests string throws here.
				this.FormatedGuests = guests.Replace(";", "\n");
				this.FormatedGuests = this.FormatedGuests.Replace(",", ", ");
				this.Names = this.FormatedGuests;
				this.Num_Of_Guests = numOfGuests;
				this.Comments = comments;
				this.provider = provider;
				this.vehicle = vehicle;
				this.driver = driver;
				// A transfer ID of 0 takes the "-" branch, and any other value builds date and
				// time text.
				if (idTransfer != 0)
				{
					// The date comes from FH_Arrival_Departure and the time from FH_Pickup. Month
					// and day are not zero-padded, while hour and minute are, so a pickup at 9:05
					// shows "09:05".
					this.HeaderDT = this.FH_Arrival_Departure.Year + "/" + this.FH_Arrival_Departure.Month + "/" + this.FH_Arrival_Departure.Day + "\n" + this.FH_Pickup.Hour.ToString("00") + ":" + this.FH_Pickup.Minute.ToString("00");
					this.CompanyFlightAndTime = this.CompanyFlight + "\n(" + this.FH_Arrival_Departure.Hour.ToString("00") + ":" + this.FH_Arrival_Departure.Minute.ToString("00") + ")";
				}
				else
				{
					this.HeaderDT = "-";
					this.CompanyFlightAndTime = this.CompanyFlight;
				}					
				// This uses the raw from and to arguments, so a transfer from "A" to "B" gives "A
				// -> B".
				this.HeaderFT = from + " -> " + to;
				// With ID 0 this gives "- A -> B". Otherwise the date and time line comes first.
				this.Header = HeaderDT + " " + HeaderFT;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}

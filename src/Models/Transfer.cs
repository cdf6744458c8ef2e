/*
 * Internal transfer record holding arrival and pickup times, route cities and points, guest text
 * and count, and comments. Provider, vehicle and driver each have a nullable ID and a text field,
 * so an unassigned one reads as null rather than 0. TransferDetails carries a formatted version of
 * similar data.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class Transfer
	{
		public int ID_Reference { get; set; }
		public int ID_Transfer { get; set; }
		public DateTime FH_Arrival_Departure { get; set; }
		public bool Canceled { get; set; }
		public DateTime FH_Pickup { get; set; }
		public DateTime Pickup_Date { get; set; }
		public string Company { get; set; }
		public int ID_Transfer_Type { get; set; }
		public string Transfer_Type_Short { get; set; }
		public string Transf_From_City { get; set; }
		public string Transf_From { get; set; }
		public string Transf_To_City { get; set; }
		public string Transf_To { get; set; }
		public string Guests { get; set; }
		public int Num_Of_Guests { get; set; }
		public string Comments { get; set; }
		public int? ID_Provider { get; set; }
		public string Provider_Desc { get; set; }
		public int? ID_Vehicle { get; set; }
		public string Vehicle { get; set; }
		public int? ID_Driver { get; set; }
		public string Driver { get; set; }

		public Transfer()
		{
		}
	}
}

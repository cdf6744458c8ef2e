/*
 * Service line of a pending reference. Price and both commissions are strings, the same as the
 * string amounts PendingReferenceByClientBody parses. Payment type and card type are nullable, so
 * a line without them reads as null rather than 0.
 */
using static AppMobile.Models.dao.ExchangeRate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class PendingReferencesServices
	{
		public int ID_Reference { get; set; }
		public int ID_Product { get; set; }
		public string Short_Description { get; set; }
		public string First_Name { get; set; }
		public string Last_Name { get; set; }
		public string Full_Name { get; set; }
		public int Age { get; set; }
		public bool Is_Infant { get; set; }
		public string Price { get; set; }
		public string Guide_Commission_At_Reference_Currency { get; set; }
		public string Driver_Commission_At_Reference_Currency { get; set; }
		public Currencies ID_Currency { get; set; }
		public string Currency_Short { get; set; }
		public int? ID_Payment_Type { get; set; }
		public string Payment_Type_Desc { get; set; }
		public int? ID_Card_Type { get; set; }
		public string Card_Type_Code { get; set; }
		public string Card_Type_Desc { get; set; }

		public PendingReferencesServices()
		{
		}
	}
}

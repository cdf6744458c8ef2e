/*
 * Formatted pending-reference row with the same fields as PendingReferenceBody, but its totalPrice
 * is an int rather than a decimal.
 */
using static AppMobile.Models.dao.ExchangeRate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class PendingReferencesFormated
	{
		public int IDReference { get; set; }
		public int IDReferenceParent { get; set; }
		public int totalPrice { get; set; }
		public Currencies IDCurrency { get; set; }
		public string currencyShort { get; set; }
		public string Products { get; set; }
		public string Guests { get; set; }
		public string totalPriceText { get; set; }

		public PendingReferencesFormated()
		{
		}
	}
}

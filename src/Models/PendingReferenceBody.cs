/*
 * Summary row for a pending reference. The constructor copies its eight arguments one-to-one and
 * computes nothing. In particular, totalPriceText is taken as given and is not derived from
 * totalPrice, so the caller must keep the two consistent.
 */
using static AppMobile.Models.dao.ExchangeRate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class PendingReferenceBody
	{
		public int IDReference { get; set; }
		public int IDReferenceParent { get; set; }
		public decimal totalPrice { get; set; }
		public Currencies IDCurrency { get; set; }
		public string currencyShort { get; set; }
		public string totalPriceText { get; set; }
		public string Products { get; set; }
		public string Guests { get; set; }

		/// <summary>
		/// The parameter order (products and guests first) differs from the property order, so
		/// positional calls must follow this signature.
		/// </summary>
		public PendingReferenceBody(string products, string guests, int idReference, int idReferenceParent, decimal totalPrice, Currencies idCurrency, string currencyShort, string totalPriceText)
		{
			this.Products = products;
			this.Guests = guests;
			this.IDReference = idReference;
			this.IDReferenceParent = idReferenceParent;
			this.totalPrice = totalPrice;
			this.IDCurrency = idCurrency;
			this.currencyShort = currencyShort;
			this.totalPriceText = totalPriceText;
		}
	}
}

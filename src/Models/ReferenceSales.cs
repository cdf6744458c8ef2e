/*
 * Mutable sale request built from public fields. Nullable IDs start null, and the sale starts as
 * not pending with amount 0. Defaults are SaleType.FIT, Currencies.CAD and PaymentType.Cash. The
 * optionals list starts empty, never null, so callers can add to it at once.
 */
using static AppMobile.Models.dao.CreditCardTypes;
using static AppMobile.Models.dao.ExchangeRate;
using static AppMobile.Models.dao.PaymentTypes;
using static AppMobile.Models.dao.SaleTypes;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class ReferenceSales
	{
		public int? idReference;
		public int? idReferenceParent;
		/// <summary>
		/// Nullable, so a sale without a card carries null instead of a default card value.
		/// </summary>
		public CreditCards? creditCard;
		public bool isPending = false;
		public int amount = 0;
		public int? idCountry = null;
		public int? idGuest = null;
		public int? idContact = null;
		public int? idClient = null;
		public int? idStaff = null;

		public string receivableName = string.Empty;

		public SaleType saleType = SaleType.FIT;
		public Currencies currency = Currencies.CAD;

		public PaymentType paymentType = PaymentType.Cash;
		public List<PricesModel> lOptionals = new List<PricesModel>();

		public string city = "";
		public string email = "";
		public string address = "";
		public string postalCode = "";
		public string date = "";
	}
}

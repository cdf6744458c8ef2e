/*
 * Per-client service row whose constructor keeps the raw price strings. It adds only the
 * whole-number parts of price and guide commission into an int TotalPrice, then builds its display
 * text.
 */
using static AppMobile.Models.dao.ExchangeRate;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class PendingReferenceServiceByClient
	{
		public int IDReference { get; set; }
		public int IDReferenceParent { get; set; }
		public int IDProduct { get; set; }
		public string ShortDescription { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName { get; set; }
		public int Age { get; set; }
		public bool IsInfant { get; set; }
		public string Price { get; set; }
		public string GuideCommissionAtReferenceCurrency { get; set; }
		public Currencies IDCurrency { get; set; }
		public string CurrencyShort { get; set; }
		public int TotalPrice { get; set; }
		public string TotalPriceText { get; set; }

		public PendingReferenceServiceByClient(int idReference, int idReferenceParent, int idProduct, string shortDescription, string firstName, string lastName, string fullName, int age, bool isInfant, string price, string guideCommission, Currencies idCurrency, string currencyShort)
		{
			this.IDReference = idReference;
			this.IDReferenceParent = idReferenceParent;
			this.IDProduct = idProduct;
			this.ShortDescription = shortDescription;
			this.FirstName = firstName;
			this.LastName = lastName;
			this.FullName = fullName;
			this.Age = age;
			this.IsInfant = isInfant;
			this.Price = price;
			this.GuideCommissionAtReferenceCurrency = guideCommission;
			this.IDCurrency = idCurrency;
			this.CurrencyShort = currencyShort;
			// Split('.').First() keeps the text before the first dot, so "100.50" becomes "100"
			// and parses to 100. A null string throws at Split, and an empty one throws at
			// int.Parse.
			int intPrice = int.Parse(price.Split('.').First());
			int intGuideCommission = int.Parse(guideCommission.Split('.').First());

			// Cents are dropped before adding, so "5.99" and "10.75" total 15, not 16.74.
			this.TotalPrice = intPrice + intGuideCommission;
			// TotalPrice is an int, so the text has no decimals, for example "Price: 15".
			this.TotalPriceText = "Price: " + this.TotalPrice;
		}
	}
}

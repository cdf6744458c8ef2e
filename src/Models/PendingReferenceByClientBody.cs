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
	/// <summary>
	/// One pending service for a client. Its total is price plus guide and driver commissions,
	/// keeping whole units only.
	/// </summary>
	public class PendingReferenceByClientBody
	{
		public int IDReference { get; set; }
		public int IDProduct { get; set; }
		public string ShortDescription { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName { get; set; }
		public int Age { get; set; }
		public bool IsInfant { get; set; }
		public string Price { get; set; }
		public string GuideCommissionAtReferenceCurrency { get; set; }
		public string DriverCommissionAtReferenceCurrency { get; set; }
		public Currencies IDCurrency { get; set; }
		public string CurrencyShort { get; set; }
		public int TotalPrice { get; set; }
		public string TotalPriceText { get; set; }

		public PendingReferenceByClientBody(int idReference, int idProduct, string shortDescription, string firstName, string lastName, string fullName, int age, bool isInfant, string price, string guideCommission, string driverCommission, Currencies idCurrency, string currencyShort)
		{
			this.IDReference = idReference;
			this.IDProduct = idProduct;
			this.ShortDescription = shortDescription;
			this.FirstName = firstName;
			this.LastName = lastName;
			this.FullName = fullName;
			this.Age = age;
			this.IsInfant = isInfant;
			this.Price = price;
			this.GuideCommissionAtReferenceCurrency = guideCommission;
			this.DriverCommissionAtReferenceCurrency = driverCommission;
			this.IDCurrency = idCurrency;
			this.CurrencyShort = currencyShort;
			// The part after the first '.' is dropped, not rounded: "12.99" becomes 12. A null,
			// empty or non-numeric string, or a comma decimal, throws.
			int intPrice = int.Parse(price.Split('.').First());
			int intGuideCommission = int.Parse(guideCommission.Split('.').First());
			int intDriverCommission = int.Parse(driverCommission.Split('.').First());
			// Example: "100.50", "10.00", "5.75" sum to 115.
			this.TotalPrice = intPrice + intGuideCommission + intDriverCommission;
			this.TotalPriceText = "Price: " + this.TotalPrice;
		}
	}
}

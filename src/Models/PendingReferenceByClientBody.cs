/*
 * Per-client service row for a pending reference. The constructor stores the raw price strings and
 * parses them as decimals using the invariant culture. It adds price, guide commission and driver
 * commission into TotalPrice and formats it as display text.
 */
using static AppMobile.Models.dao.ExchangeRate;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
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
		public decimal TotalPrice { get; set; }
		public string TotalPriceText { get; set; }

		/// <summary>
		/// Any parse failure throws out of the constructor, so no partly built object is returned.
		/// </summary>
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
			// The amounts keep their cents. A null, empty or non-numeric string throws.
			decimal decPrice = decimal.Parse(price, CultureInfo.InvariantCulture);
			// Invariant culture means "." is the decimal separator whatever the device language
			// is.
			decimal decGuideCommission = decimal.Parse(guideCommission, CultureInfo.InvariantCulture);
			// The driver commission is part of the total here, unlike
			// PendingReferenceServiceByClient, which adds only price and guide commission.
			decimal decDriverCommission = decimal.Parse(driverCommission, CultureInfo.InvariantCulture);
			// Example: "100.50", "10.00", "5.75" sum to 116.25.
			this.TotalPrice = decPrice + decGuideCommission + decDriverCommission;
			// The "0.##" format drops trailing zeros: 116.25 shows "116.25", 116.50 shows "116.5",
			// and 116.00 shows "116". With no culture given, the separator follows the current
			// culture.
			this.TotalPriceText = "Price: " + this.TotalPrice.ToString("0.##");
		}
	}
}

/*
 * Flat record of one optional sold by a guide. Price, commission and their combined text are
 * strings, and IDCurrency uses the Currencies type. Payment data includes a nullable card-type ID,
 * so non-card payments can carry null instead of a card.
 */
using AppMobile.Models.dao;
using static AppMobile.Models.dao.ExchangeRate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class GuideOptional
	{
		public int IdReference { get; set; }
		public string ShortDescription { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName { get; set; }
		public string Price { get; set; }
		public string GuideCommission { get; set; }
		public Currencies IDCurrency { get; set; }
		public string CurrencyShort { get; set; }

		public int IdPaymentType { get; set; }
		public string PaymentTypeDesc { get; set; }

		/// <summary>
		/// Nullable, unlike IdPaymentType, so a missing card type reads as null rather than 0.
		/// </summary>
		public int? IdCardType { get; set; }
		public string PaymentTypeText { get; set; }
		public string CardTypeCode { get; set; }
		public string CardTypeDesc { get; set; }
		public string PriceCommissionCurrency { get; set; }

		public GuideOptional()
		{
		}
	}
}

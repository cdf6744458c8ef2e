/*
 * Per-product optional summary with two parallel sets of decimal price, commission and total, one
 * for CAD and one for USD. Each set has its own text form. The class computes nothing, so totals
 * and texts must be filled consistently by whoever builds it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class GuideOptionalByProduct
	{
		public string ProductName { get; set; }
		public string Type { get; set; }
		public string AuxType { get; set; }
		public int Guests { get; set; }
		public string GuestsText { get; set; }
		public decimal PriceCAD { get; set; }
		public decimal CommissionCAD { get; set; }
		public decimal TotalCAD { get; set; }
		public string TotalTextCAD { get; set; }
		public decimal PriceUSD { get; set; }
		public decimal CommissionUSD { get; set; }
		public decimal TotalUSD { get; set; }
		public string TotalTextUSD { get; set; }

		public GuideOptionalByProduct()
		{
		}
	}
}

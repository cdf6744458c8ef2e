using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	/// <summary>
	/// Optional totals per product, kept as separate integer amounts for CAD and USD, each with a
	/// text form for display.
	/// </summary>
	class GuideOptionalByProduct
	{
		public string ProductName { get; set; }
		public string Type { get; set; }
		public string AuxType { get; set; }
		public int Guests { get; set; }
		public string GuestsText { get; set; }
		public int PriceCAD { get; set; }
		public int CommissionCAD { get; set; }
		public int TotalCAD { get; set; }
		public string TotalTextCAD { get; set; }
		public int PriceUSD { get; set; }
		public int CommissionUSD { get; set; }
		public int TotalUSD { get; set; }
		public string TotalTextUSD { get; set; }

		public GuideOptionalByProduct()
		{
		}
	}
}

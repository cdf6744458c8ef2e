/*
 * Holds one circuit as a product ID and a short description, with no logic.
 */
using static AppMobile.Models.dao.ExchangeRate;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AppMobile.Models
{
	public class Circuit
	{
		public int ID_Product { get; set; }
		public string Short_Description { get; set; }

		public Circuit ()
		{
		}
	}
}

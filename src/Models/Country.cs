/*
 * Plain country record: a numeric ID and a description, with no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class Country
	{
		public int IDCountry { get; set; }
		public string CountryDesc { get; set; }

		public Country ()
		{
		}
	}
}

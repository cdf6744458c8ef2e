/*
 * Plain city record: a numeric ID and a description, with no logic or validation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class City
	{
		public int ID_City { get; set; }
		public string City_Desc { get; set; }

		public City ()
		{
		}
	}
}

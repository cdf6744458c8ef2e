/*
 * Contact of a provider with three bool email subscription flags and no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class ProviderContact
	{
		public int ID_Contact { get; set; }
		public int ID_Provider { get; set; }
		public string First_Name { get; set; }
		public string Last_Name { get; set; }
		public bool Email_FIT { get; set; }
		public bool Email_Groups { get; set; }
		public bool Email_Vouchers { get; set; }

		public ProviderContact ()
		{
		}
	}
}

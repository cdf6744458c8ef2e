/*
 * Guest on a departure: reference ID, names, a code, age, and a MyReference flag, with no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class DepartureGuest
	{
		public int IdReference { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Code { get; set; }
		public int Age { get; set; }
		public bool MyReference { get; set; }

		public DepartureGuest()
		{
		}
	}
}

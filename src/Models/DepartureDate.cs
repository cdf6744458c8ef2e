/*
 * Departure date record that keeps both the date and its text form as strings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class DepartureDate
	{
		public string Start_Date { get; set; }
		public string start_date_txt { get; set; }

		public DepartureDate ()
		{
		}
	}
}

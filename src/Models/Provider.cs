/*
 * Plain provider record: numeric ID and description, with no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class Provider
	{
		public int ID_Provider { get; set; }
		public string Provider_Desc { get; set; }

		public Provider ()
		{
		}
	}
}

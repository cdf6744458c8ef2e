/*
 * Internal name-and-value pair; Value is an int, so it holds no fractional part.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class Currency
	{
		public string Name { get; set; }
		public int Value { get; set; }

		public Currency ()
		{
		}
	}
}

/*
 * Hotel record whose provider ID is a string, unlike Provider's int ID, plus description and
 * EntradaSalida text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class HotelAux
	{
		public string IdProvider{get; set;}
		public string ProviderDesc{get; set;}
		public string EntradaSalida { get; set; }

		public HotelAux()
		{
		}
	}
}

/*
 * Internal card-type record holding an ID, a description and a code, with no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class CreditCard
	{
		public int ID_Card_Type { get; set; }
		public string Card_Type_Desc { get; set; }
		public string Card_Type_Code { get; set; }

		public CreditCard ()
		{
		}
	}
}

/*
 * Internal role record: ID, description and two access flags for web and mobile, with no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class ContactRol
	{
		public int ID_Role { get; set; }
		public string Role_Desc { get; set; }
		public bool WebAccess { get; set; }
		public bool MobileAccess { get; set; }

		public ContactRol ()
		{
		}
	}
}

/*
 * Contact record mapped to JSON by explicit names. Cellphone is read from and written to the key
 * "CellPhone". Roles is ignored by the serializer. NickName has no attribute, so it uses its own
 * name.
 */
using AppMobile.Models.dao;
using static AppMobile.Models.dao.RolTypes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AppMobile.Models
{
	public class Contact
	{
		[JsonProperty(PropertyName = "IDContact")]
		public int IDContact { get; set; }

		[JsonProperty(PropertyName = "IDProvider")]
		public int IDProvider { get; set; }

		[JsonProperty(PropertyName = "FirstName")]
		public string FirstName { get; set; }

		[JsonProperty(PropertyName = "LastName")]
		public string LastName { get; set; }

		/// <summary>
		/// Never filled from or written to JSON, so it stays null after deserialization until code
		/// sets it.
		/// </summary>
		[JsonIgnore]
		public List<RolType> Roles { get; set; }

		[JsonProperty(PropertyName = "CellPhone")]
		public string Cellphone { get; set; }

		[JsonProperty(PropertyName = "Telephone")]
		public string Telephone { get; set; }

		[JsonProperty(PropertyName = "AcceptedTerms")]
		public bool AcceptedTerms { get; set; }

		public string NickName { get; set; }
	}
}

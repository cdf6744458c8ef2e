/*
 * Internal aggregate for an optional whose constructor sets every string field to "" rather than
 * null; HasOptional is a string here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	class ReferenceOptionalsAux_Old
	{
		public int idProduct { get; set; }
		public string OptionalName { get; set; }
		public string Names { get; set; }
		public string Rooms { get; set; }
		public string HasOptional { get; set; }

		public ReferenceOptionalsAux_Old(int idProduct)
		{
			this.idProduct = idProduct;
			this.OptionalName = "";
			this.Names = "";
			this.Rooms = "";
			this.HasOptional = "";
		}
	}
}

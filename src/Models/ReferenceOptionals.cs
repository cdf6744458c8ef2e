/*
 * One optional per guest and room, with product type, service date, Day_From and an int Selected
 * flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class ReferenceOptionals
	{
		public int IdProduct { get; set; }
		public string ShortDescription { get; set; }
		public int IdProductType { get; set; }
		public int RoomNumber { get; set; }
		public string FullName { get; set; }
		public int idGuest { get; set; }
		public int Age { get; set; }
		public DateTime Service_Date { get; set; }
		public int Day_From { get; set; }
		public int Selected { get; set; }

		public ReferenceOptionals()
		{
		}
	}
}

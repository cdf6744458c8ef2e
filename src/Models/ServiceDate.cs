/*
 * Service date paired with a flag telling whether a voucher exists.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class ServiceDate
	{
		public DateTime Service_Date { get; set; }
		public bool Has_Voucher { get; set; }

		public ServiceDate()
		{
		}
	}
}

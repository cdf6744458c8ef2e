/*
 * Flat record of one pending reference: status, client, creator and updater, currency, country and
 * first service. ID_Product is the only nullable field, so a reference without a product reads as
 * null rather than 0. Name and description fields are stored as received, with no logic.
 */
using static AppMobile.Models.dao.ExchangeRate;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class PendingReferences
	{
		public int ID_Reference { get; set; }
		public string Name { get; set; }
		public int ID_Client { get; set; }
		public int ID_Reference_Status { get; set; }
		public int Created_By { get; set; }
		public DateTime Created_Date { get; set; }
		public int Updated_By { get; set; }
		public DateTime Updated_Date { get; set; }
		public int ID_Contact_In_Name_Of { get; set; }
		public Currencies ID_Currency { get; set; }
		public string Currency_Short { get; set; }
		public string Client_Desc { get; set; }
		public string Reference_Status_Desc_EN { get; set; }
		public string Reference_Status_Desc_Internal { get; set; }
		public DateTime First_Service_Date { get; set; }
		public int? ID_Product { get; set; }
		public string Short_Description { get; set; }
		public string ID_Receivable { get; set; }
		public int ID_Reference_Parent { get; set; }
		public int ID_Sale_Type { get; set; }
		public int ID_Country { get; set; }
		public string Country_Desc { get; set; }

		public PendingReferences()
		{
		}
	}
}

/*
 * Internal row for an optional on a departure. Its parent reference and creator fields are
 * strings, and it has no constructor logic.
 */
using System;

namespace AppMobile.Models
{
	class OptionalsOfDeparture
	{
		public int ID_Reference { get; set; }
		public string id_reference_parent { get; set; }
		public int ID_Product { get; set; }
		public string Short_Description { get; set; }
		public int ID_Product_Type { get; set; }
		public DateTime Service_Date { get; set; }
		public string full_name { get; set; }
		public string created_by { get; set; }
		public string created_by_name { get; set; }
		public string Code { get; set; }
		public string Card_Type_Code { get; set; }
		public string Card_Type_Desc { get; set; }

		public OptionalsOfDeparture()
		{
		}
	}
}

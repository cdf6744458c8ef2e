/*
 * Price request or result per product and guest. All monetary amounts are doubles, and the service
 * date is a DateTime.
 */
using System;

namespace AppMobile.Models
{
	public class PricesModel
	{
		public int idProduct { get; set; }
		public int idGuest { get; set; }
		public DateTime serviceDate { get; set; }
		public int age { get; set; }
		public double guideCommission { get; set; }
		public double driverCommission { get; set; }
		public double price { get; set; }
		public double finalPrice { get; set; }

		public PricesModel()
		{

		}
	}
}

/*
 * Request model whose six fields are all strings, including IDs, date and age.
 */
namespace AppMobile.Models
{
	public class OptionalsModel
	{
		public string idProduct { get; set; }
		public string idGuest { get; set; }
		public string serviceDate { get; set; }
		public string age { get; set; }
		public string idCurrency { get; set; }
		public string idSaleType { get; set; }

		public OptionalsModel()
		{
		}
	}
}

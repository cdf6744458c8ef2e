/*
 * Plain product record: numeric ID and short description.
 */
namespace AppMobile.Models
{
	public class Product
	{
		public int ID_Product { get; set; }
		public string Short_Description { get; set; }

		public Product()
		{
		}
	}
}

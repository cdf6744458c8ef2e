/*
 * Pairs a product ID and short description with an image name that the constructor always sets to
 * "remove.png".
 */
namespace AppMobile.Models
{
	public class CircuitMealVouchers
	{
		public int ID_Product { get; set; }
		public string Short_Description { get; set; }
		public string Img { get; set; }

		/// <summary>
		/// Takes only the ID and description; Img is not a parameter, so a different image has to
		/// be assigned after construction.
		/// </summary>
		public CircuitMealVouchers(int idProduct, string shortDescription)
		{
			ID_Product = idProduct;
			Short_Description = shortDescription;
			Img = "remove.png";
		}
	}
}

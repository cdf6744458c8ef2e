/*
 * Maps the JSON key "Message" onto the lowercase message property.
 */
using Newtonsoft.Json;

namespace AppMobile.Models
{
	public class ErrorResponse
	{
		[JsonProperty(PropertyName = "Message")]
		public string message { get; set; }
	}
}

/*
 * Plain error payload holding a code, description, HTTP status and message.
 */
namespace DeliveryMobile
{
	public class ErrorResponse
	{
        public string Code { get; set; }
        public string Description { get; set; }
        public int HttpStatusCode { get; set; }
        public string Message { get; set; }
    }
}

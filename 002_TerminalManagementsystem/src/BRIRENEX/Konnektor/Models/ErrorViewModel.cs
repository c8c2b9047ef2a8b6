/*
 * Error-page model: the request id is shown only when non-empty.
 */
namespace BRIRENEX.Konnektor.Models
{
	public class ErrorViewModel
	{
		public string? RequestId { get; set; }

		public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
	}
}

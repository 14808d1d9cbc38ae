/*
 * Contract for fetching a URL's response body as text, by request method.
 */
namespace HTTPWebResponse
{
	public interface HTTPWebInterface
	{
		string GetHTTPResponse (string strURL, string strRequestMethod);
		string GetHTTPResponseString (string strURL, string strRequestMethod);
	}
}

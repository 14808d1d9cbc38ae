/*
 * Holds one request's success flag and response text, which clsHTTPWebResponse fills in.
 */
namespace HTTPWebResponse
{
	public struct structHTTPResponse
	{
		public bool nReturnValue;
		public string strHTTPResponse;
	}
}

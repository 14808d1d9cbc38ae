/*
 * Reads a URL and a request method from the first two command-line arguments, then prints both
 * response calls made on one instance.
 */
using System;
using HTTPWebResponse;
namespace Example
{
	class Program
	{
		static void Main (string[] args)
		{
			string strURL = args [0];
			string strRequestMethod = args [1];
			HTTPWebInterface objWeb = new clsHTTPWebResponse ();
			Console.WriteLine ("GetHTTPResponse: " + objWeb.GetHTTPResponse (strURL, strRequestMethod));
			Console.WriteLine ("GetHTTPResponseString: " + objWeb.GetHTTPResponseString (strURL, strRequestMethod));
		}
	}
}

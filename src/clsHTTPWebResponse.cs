/*
 * Sends a GET or POST request and returns the response body decoded as UTF-8 text, through two
 * near-identical methods that differ in how much of the body they read and what they return on
 * failure. For POST, the part after the first '?' becomes a form-encoded body sent to the part
 * before it. Both methods set TLS protocols and a certificate callback on the static
 * ServicePointManager, so these settings hold for every later request in the application.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
namespace HTTPWebResponse
{
	public class clsHTTPWebResponse : HTTPWebInterface
	{
		/// <summary>
		/// Reads at most the first 4096 bytes, so longer bodies come back cut short. Any exception
		/// is caught, and its text is returned after a fixed error prefix.
		/// </summary>
		public string GetHTTPResponse (string strURL, string strRequestMethod)
		{
			structHTTPResponse objResponse = new structHTTPResponse ();
			try {
				HttpWebRequest webRequest = null;
				ServicePointManager.ServerCertificateValidationCallback = customCertificateValidation;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
				// Matching ignores case and surrounding spaces, so " post " sends a POST. Every
				// other value falls to GET. A null method throws, and the catch reports it.
				if (strRequestMethod.ToUpper ().Trim () == "POST") {
					string[] arrSplitURL = strURL.Split (new char[]{ '?' }, 2);
					string strRequestURL = string.Empty;
					string strRequestData = string.Empty;
					strRequestURL = arrSplitURL [0];
					if (arrSplitURL.Length > 1) {
						strRequestData = arrSplitURL [1];
					}
					webRequest = (HttpWebRequest)WebRequest.Create (strRequestURL);
					webRequest.Method = "POST";
					webRequest.ContentType = "application/x-www-form-urlencoded";
					webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
					byte[] bytes = System.Text.Encoding.UTF8.GetBytes (strRequestData);
					// HttpWebRequest fixes its headers once the request stream is opened, so
					// ContentLength must be set before GetRequestStream.
					webRequest.ContentLength = bytes.Length;
					webRequest.AllowAutoRedirect = true;
					Stream os = webRequest.GetRequestStream ();
					os.Write (bytes, 0, bytes.Length);
					os.Close ();
				} else {
					Uri uri = new Uri (strURL);
					webRequest = (HttpWebRequest)WebRequest.Create (uri);
					webRequest.Method = "GET";
					webRequest.ContentType = "application/x-www-form-urlencoded";
					webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
				}
				HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse ();
				BinaryReader oRead = new BinaryReader (response.GetResponseStream ());
				// An empty body gives an empty array, which clears the success flag below.
				byte[] responseBytes = oRead.ReadBytes (4096);
				response.Close ();
				objResponse.nReturnValue = true;
				if (responseBytes.Length == 0) {
					objResponse.nReturnValue = false;
				}
				objResponse.strHTTPResponse = System.Text.Encoding.UTF8.GetString (responseBytes);
			} catch (Exception ex) {
				objResponse.nReturnValue = false;
				string strErrMsg = "Error occurred while parsing the response" + ex.ToString ();
				if (ex.ToString ().Length < 4000) {
					objResponse.strHTTPResponse = strErrMsg;
				} else {
					objResponse.strHTTPResponse = strErrMsg;
				}
			}
			return objResponse.strHTTPResponse;
		}
		/// <summary>
		/// Sends the same request as GetHTTPResponse but reads the whole body. Both an exception
		/// and an empty body return an empty string.
		/// </summary>
		public string GetHTTPResponseString (string strURL, string strRequestMethod)
		{
			structHTTPResponse objResponse = new structHTTPResponse ();
			try {
				HttpWebRequest webRequest = null;
				ServicePointManager.ServerCertificateValidationCallback = customCertificateValidation;
				// Makes a POST send "Expect: 100-continue" and wait for the server's reply before
				// sending its body. This setting is process-wide.
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
				if (strRequestMethod.ToUpper ().Trim () == "POST") {
					string[] arrSplitURL = strURL.Split (new char[]{ '?' }, 2);
					string strRequestURL = string.Empty;
					string strRequestData = string.Empty;
					strRequestURL = arrSplitURL [0];
					if (arrSplitURL.Length > 1) {
						strRequestData = arrSplitURL [1];
					}
					webRequest = (HttpWebRequest)WebRequest.Create (strRequestURL);
					webRequest.Method = "POST";
					webRequest.ContentType = "application/x-www-form-urlencoded";
					webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
					byte[] bytes = System.Text.Encoding.UTF8.GetBytes (strRequestData);
					webRequest.ContentLength = bytes.Length;
					webRequest.AllowAutoRedirect = true;
					Stream os = webRequest.GetRequestStream ();
					os.Write (bytes, 0, bytes.Length);
					os.Close ();
				} else {
					Uri uri = new Uri (strURL);
					webRequest = (HttpWebRequest)WebRequest.Create (uri);
					webRequest.Method = "GET";
					webRequest.ContentType = "application/x-www-form-urlencoded";
					webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
				}
				HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse ();
				BinaryReader oRead = new BinaryReader (response.GetResponseStream ());
				// ContentLength is -1 when the server sends no Content-Length header, for example
				// on a chunked reply, and then the stream is copied to its end. Otherwise that
				// many bytes are read: a length of 1500 reads up to 1500 bytes.
				long size = response.ContentLength;
				byte[] responseBytes;
				if (size < 0) {
					MemoryStream ms = new MemoryStream ();
					oRead.BaseStream.CopyTo (ms);
					responseBytes = ms.ToArray ();
				} else {
					responseBytes = oRead.ReadBytes ((int)size);
				}
				response.Close ();
				objResponse.strHTTPResponse = "";
				objResponse.nReturnValue = true;
				if (responseBytes.Length == 0) {
					objResponse.nReturnValue = false;
				}
				objResponse.strHTTPResponse = System.Text.Encoding.UTF8.GetString (responseBytes);
			} catch (Exception ex) {
				objResponse.nReturnValue = false;
				if (ex.ToString ().Length < 4000) {
					objResponse.strHTTPResponse = "";
				} else {
					objResponse.strHTTPResponse = "";
				}
			}
			return objResponse.strHTTPResponse;
		}
		/// <summary>
		/// Accepts the server certificate only when SslPolicyErrors is None. A name mismatch, an
		/// untrusted chain or a missing certificate fails the request.
		/// </summary>
		private bool customCertificateValidation (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
		{
			return error == SslPolicyErrors.None;
		}
	}
}

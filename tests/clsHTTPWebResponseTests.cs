/*
 * Tests the HTTP wrapper against servers run on the loopback address: an HttpListener from Serve,
 * or openssl s_server with a self-signed certificate. The listener thread writes the request
 * method, client endpoint, path, content type and body into fields, and each test reads them after
 * the wrapper call returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
namespace HTTPWebResponse.Tests
{
	public class clsHTTPWebResponseTests
	{
		/// <summary>
		/// Declared as the interface, so every test goes through the interface's members.
		/// </summary>
		HTTPWebInterface objWeb = new clsHTTPWebResponse ();
		string strMethod, strPath, strContentType, strBody, strClient;

		/// <summary>
		/// Port 0 makes the OS pick an unused port; the listener is stopped so a server can bind
		/// that port afterwards.
		/// </summary>
		static int FreePort ()
		{
			TcpListener objListener = new TcpListener (IPAddress.Loopback, 0);
			objListener.Start ();
			int nPort = ((IPEndPoint)objListener.LocalEndpoint).Port;
			objListener.Stop ();
			return nPort;
		}

		// Starts an HttpListener on 127.0.0.1 that answers every request with strReply and keeps each request's parts.
		string Serve (string strReply, int nStatus = 200, bool bChunked = false)
		{
			string strURL = "http://127.0.0.1:" + FreePort () + "/";
			HttpListener objListener = new HttpListener ();
			objListener.Prefixes.Add (strURL);
			objListener.Start ();
			// A background thread does not keep the test process alive; the loop serves requests
			// until the process ends.
			new Thread (() => {
				while (true) {
					HttpListenerContext objContext = objListener.GetContext ();
					strMethod = objContext.Request.HttpMethod;
					strClient = objContext.Request.RemoteEndPoint.ToString ();
					strPath = objContext.Request.Url.AbsolutePath;
					strContentType = objContext.Request.ContentType;
					// The fields are filled before the response is closed, so they are set by the
					// time the client call returns.
					strBody = new StreamReader (objContext.Request.InputStream).ReadToEnd ();
					byte[] bytes = Encoding.UTF8.GetBytes (strReply);
					objContext.Response.StatusCode = nStatus;
					// Chunked replies carry no Content-Length, so the client must read until the
					// stream ends; the theory test runs with both modes.
					if (bChunked) {
						objContext.Response.SendChunked = true;
					} else {
						objContext.Response.ContentLength64 = bytes.Length;
					}
					objContext.Response.OutputStream.Write (bytes, 0, bytes.Length);
					objContext.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
			return strURL;
		}

		static string LongBody ()
		{
			StringBuilder objText = new StringBuilder ();
			// Appends "0 1 2 …" until there are at least 10000 characters; the text is all ASCII,
			// so its character count equals its UTF-8 byte count.
			for (int i = 0; objText.Length < 10000; i++) {
				objText.Append (i).Append (' ');
			}
			return objText.ToString ();
		}

		[Fact]
		public void GetHTTPResponse_Get_ReturnsFirst4096BytesOfBody ()
		{
			string strReply = LongBody ();
			Assert.Equal (strReply.Substring (0, 4096), objWeb.GetHTTPResponse (Serve (strReply), "GET"));
			Assert.Equal ("GET", strMethod);
		}

		[Theory]
		[InlineData (false)]
		[InlineData (true)]
		public void GetHTTPResponseString_Get_ReturnsWholeBody (bool bChunked)
		{
			string strReply = LongBody ();
			Assert.Equal (strReply, objWeb.GetHTTPResponseString (Serve (strReply, bChunked: bChunked), "GET"));
		}

		[Fact]
		public void BothCalls_Post_SendQueryStringAsFormBody ()
		{
			// The query contains a second '?', and the expected body keeps it, so only the first
			// '?' separates path from form data.
			string strURL = Serve ("posted") + "form/submit?name=a?b&n=1";
			// The method " post " is expected to reach the server trimmed and upper-cased as POST.
			Assert.Equal ("posted", objWeb.GetHTTPResponse (strURL, " post "));
			Assert.Equal ("POST", strMethod);
			Assert.Equal ("/form/submit", strPath);
			Assert.Equal ("application/x-www-form-urlencoded", strContentType);
			Assert.Equal ("name=a?b&n=1", strBody);
			// Clearing the field shows that the second call sent the body itself.
			strBody = null;
			Assert.Equal ("posted", objWeb.GetHTTPResponseString (strURL, " post "));
			Assert.Equal ("name=a?b&n=1", strBody);
		}

		[Fact]
		public void BothCalls_InARowToKeepAliveServer_ReuseConnectionAndReturnBody ()
		{
			// The 'é' requires UTF-8 decoding; an equal client endpoint after the second call
			// means one TCP connection served both calls.
			string strURL = Serve ("same connection caf\u00e9");
			Assert.Equal ("same connection caf\u00e9", objWeb.GetHTTPResponse (strURL, "GET"));
			string strFirstClient = strClient;
			Assert.Equal ("same connection caf\u00e9", objWeb.GetHTTPResponseString (strURL, "GET"));
			Assert.Equal (strFirstClient, strClient);
		}

		[Fact]
		public void BothCalls_NotFoundOrNoServer_ReturnErrorTextAndEmpty ()
		{
			// A 404 and a port with no listener must both give the error-text prefix from
			// GetHTTPResponse and an empty string from GetHTTPResponseString.
			string strURL = Serve ("missing", 404);
			Assert.StartsWith ("Error occurred while parsing the response", objWeb.GetHTTPResponse (strURL, "GET"));
			Assert.Equal ("", objWeb.GetHTTPResponseString (strURL, "GET"));
			strURL = "http://127.0.0.1:" + FreePort () + "/";
			Assert.StartsWith ("Error occurred while parsing the response", objWeb.GetHTTPResponse (strURL, "GET"));
			Assert.Equal ("", objWeb.GetHTTPResponseString (strURL, "GET"));
		}

		[Fact]
		public void BothCalls_SelfSignedCertificate_AreRefused ()
		{
			string strDir = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ());
			Directory.CreateDirectory (strDir);
			string strKey = Path.Combine (strDir, "key.pem"), strCert = Path.Combine (strDir, "cert.pem");
			Process.Start ("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout " + strKey + " -out " + strCert).WaitForExit ();
			int nPort = FreePort ();
			Process objServer = Process.Start (new ProcessStartInfo ("openssl", "s_server -www -accept 127.0.0.1:" + nPort + " -key " + strKey + " -cert " + strCert) { UseShellExecute = false, RedirectStandardOutput = true });
			try {
				// Reads server output until the "ACCEPT" line, or until the stream ends, so
				// requests are sent only after the server is listening.
				for (string strLine = ""; strLine != null && strLine != "ACCEPT"; strLine = objServer.StandardOutput.ReadLine ()) {
				}
				string strURL = "https://127.0.0.1:" + nPort + "/";
				Assert.StartsWith ("Error occurred while parsing the response", objWeb.GetHTTPResponse (strURL, "GET"));
				Assert.Equal ("", objWeb.GetHTTPResponseString (strURL, "GET"));
				// Exactly one validation handler must be registered after both calls.
				Assert.Single (ServicePointManager.ServerCertificateValidationCallback.GetInvocationList ());
				Assert.False (ServicePointManager.SecurityProtocol.HasFlag (SecurityProtocolType.Ssl3));
			} finally {
				// Runs even when an assertion fails, so the server is stopped and the key files
				// are removed.
				objServer.Kill ();
				Directory.Delete (strDir, true);
			}
		}
	}
}

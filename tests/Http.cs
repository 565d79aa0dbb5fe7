/*
 * Sends HTTP requests to remote-control services for the tests and blocks on each answer. A port
 * of 0 means the service that Http starts in this test process on a port that is free on loopback;
 * passing a form makes the request a POST.
 */
using RalmeNex.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace RalmeNex.Tests
{
	public static class Http
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		// The remote control of this test process, started once, as the program starts it.
		public static readonly int ServicePort = StartService();

		/// <summary>
		/// Binding to port 0 makes the OS pick an unused port, which is read back and then released
		/// for the caller.
		/// </summary>
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static HttpResponseMessage Send(string path, int port = 0, string userAgent = null, HttpContent form = null)
		{
			var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, $"http://127.0.0.1:{(port == 0 ? ServicePort : port)}{path}") { Content = form };
			if(userAgent != null)
				request.Headers.UserAgent.ParseAdd(userAgent);
			return client.SendAsync(request).Result;
		}

		public static int Status(string path, int port = 0)
		{
			return (int)Send(path, port).StatusCode;
		}

		private static int StartService()
		{
			var port = FreePort();
			RemoteControlService.Start(port);
			return port;
		}
	}
}

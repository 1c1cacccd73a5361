/*
 * Starts TGServer.dll under dotnet as a child process for each test class that uses it. The
 * constructor registers an HTTP implementation in Cpdr if none is there, picks three free loopback
 * ports, passes them on the command line and collects every console line in Output. It then waits
 * until a line starting with "TGServer:" appears. Tests reach the server through CreateResolver
 * and Register against Url, and Dispose kills the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;

namespace Tests.ClientServices
{
	/// <summary>
	/// Runs stubs/TGServer in its own process on free loopback ports, and posts the client's JSON
	/// with HttpClient (the scripts' HttpNetworking needs the engine's frame loop).
	/// </summary>
	public class ServerFixture : IDisposable
	{
		/// <summary>
		/// Sends a blocking POST and returns the response body as text whatever the status code.
		/// </summary>
		private class HttpClientNetworking : IHttpNetworking
		{
			/// <summary>
			/// One HttpClient is shared by every fixture in the process.
			/// </summary>
			private static readonly HttpClient _client = new HttpClient();

			public string Post(string url, IEnumerable<KeyValuePair<string, string>> headers, string data)
			{
				var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(data, Encoding.UTF8, "application/json") };
				foreach(var header in headers)
				{
					request.Headers.Add(header.Key, header.Value);
				}
				return _client.Send(request).Content.ReadAsStringAsync().Result;
			}
		}

		private readonly Process _server;
		/// <summary>
		/// At the end of the stream OutputDataReceived supplies null Data, so readers of Output
		/// skip null entries.
		/// </summary>
		public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();
		public readonly string Url;

		public ServerFixture() : this(null)
		{
		}

		/// <summary>
		/// turnSeconds: the game server's turn limit, when not its own.
		/// </summary>
		protected ServerFixture(string turnSeconds)
		{
			// The implementation is added only when none is registered, so a second fixture keeps
			// the first one's registration.
			if(Cpdr.Get<IHttpNetworking>() == null)
			{
				Cpdr.Add<IHttpNetworking>(new HttpClientNetworking());
			}

			// The ports are free only when checked, because FreePort releases them before the
			// server binds.
			var httpPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
			var socketPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
			var gamePort = FreePort(SocketType.Dgram, ProtocolType.Udp);
			Url = string.Format("http://127.0.0.1:{0}/api/", httpPort);
			// The server takes its ports in the order HTTP, socket, game.
			var start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} {2} {3}", Path.Combine(AppContext.BaseDirectory, "TGServer.dll"), httpPort, socketPort, gamePort))
			{
				RedirectStandardOutput = true
			};
			// Sets the server's turn limit through the environment only when a subclass asks for
			// one.
			if(turnSeconds != null)
			{
				start.Environment["TGSERVER_TURN_SECONDS"] = turnSeconds;
			}
			_server = Process.Start(start);
			_server.OutputDataReceived += (sender, args) => Output.Enqueue(args.Data);
			_server.BeginOutputReadLine();
			// The wait's result is ignored, so after 5 seconds without the line the tests go on
			// anyway.
			Tests.MessageNetworking.LoopbackFixture.WaitUntil(() => Output.Any(line => line != null && line.StartsWith("TGServer:")));
		}

		public ServiceResolver CreateResolver()
		{
			return ServiceResolver.Create(ApplicationsTG.AzedeemCardGame, null, Url);
		}

		public ClientTG Register(string name)
		{
			// The random suffix makes every email unique, so the same nickname can be registered
			// again and again.
			var email = name + Guid.NewGuid().ToString("N") + "@mail.example";
			return ClientTG.Register(CreateResolver(), name, email, "secret", true);
		}

		private static int FreePort(SocketType socketType, ProtocolType protocolType)
		{
			using(var socket = new Socket(AddressFamily.InterNetwork, socketType, protocolType))
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				return ((IPEndPoint)socket.LocalEndPoint).Port;
			}
		}

		public void Dispose()
		{
			_server.Kill();
		}
	}
}

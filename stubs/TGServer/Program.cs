// Plain stand-in of the account, chat and game server, on 127.0.0.1 only.
// Usage: TGServer [httpPort] [socketPort]; without arguments TGSERVER_HTTP_PORT and
// TGSERVER_SOCKET_PORT, else 47180 and 47181.
using System;
using System.Collections.Generic;
using System.Threading;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.MessageNetworking;

namespace TGServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var httpPort = GetPort(args, 0, "TGSERVER_HTTP_PORT", 47180);
			var socketPort = GetPort(args, 1, "TGSERVER_SOCKET_PORT", 47181);
			var socketEndpoint = "127.0.0.1:" + socketPort;

			var accounts = new Accounts();
			new HttpServices(accounts, httpPort, new Dictionary<string, string> { { "Chat", socketEndpoint } }).Start();

			Cpdr.Add<IThreading>(new ServerThreading());
			MQChannelFactory.Initialize(2, 10);
			var chat = new ChatService();
			MQChannelFactory.StartListening(socketPort, accounts.GetTokenBytes, chat.Accept);
			chat.Start();

			Console.WriteLine("TGServer: http://127.0.0.1:{0}/api/, sockets on {1}", httpPort, socketEndpoint);
			Thread.Sleep(Timeout.Infinite);
		}

		private static int GetPort(string[] args, int index, string variable, int defaultPort)
		{
			if(args.Length > index)
			{
				return int.Parse(args[index]);
			}
			return int.Parse(Environment.GetEnvironmentVariable(variable) ?? defaultPort.ToString());
		}
	}
}

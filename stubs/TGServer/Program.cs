// Plain stand-in of the account, chat and game server, on 127.0.0.1 only.
// Usage: TGServer [httpPort] [socketPort] [gamePort]; without arguments TGSERVER_HTTP_PORT,
// TGSERVER_SOCKET_PORT and TGSERVER_GAME_PORT, else 47180, 47181 and the socket port + 1.
// TGSERVER_TURN_SECONDS sets the battles' turn limit (27 s).
using System;
using System.Collections.Generic;
using System.Threading;
using CardGame.ClientBll.Multiplayer;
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
			var gamePort = GetPort(args, 2, "TGSERVER_GAME_PORT", socketPort + 1);
			var socketEndpoint = "127.0.0.1:" + socketPort;

			var accounts = new Accounts();
			var game = new GameService(accounts, TimeSpan.FromSeconds(int.Parse(Environment.GetEnvironmentVariable("TGSERVER_TURN_SECONDS") ?? "27")));
			var socketServices = new Dictionary<string, string> { { "Chat", socketEndpoint }, { MPGame.ServiceName, "127.0.0.1:" + gamePort } };
			new HttpServices(accounts, game, httpPort, socketServices).Start();

			Cpdr.Add<IThreading>(new ServerThreading());
			MQChannelFactory.Initialize(2, 10);
			var chat = new ChatService();
			MQChannelFactory.StartListening(socketPort, accounts.GetTokenBytes, chat.Accept);
			chat.Start();
			MQChannelFactory.StartListening(gamePort, accounts.GetTokenBytes, game.Accept);
			game.Start();

			Console.WriteLine("TGServer: http://127.0.0.1:{0}/api/, sockets on {1}, game on {2}", httpPort, socketEndpoint, gamePort);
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

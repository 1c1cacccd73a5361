using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Player
{
	/// <summary>
	/// The start of the game: `dotnet run --project Player`, then one command a line on standard input
	/// (see Session). It ends on `quit`, when the game quits, or when the input ends: then the process
	/// ends, as the engine's does, whatever threads the game still runs.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while((line = Console.ReadLine()) != null)
				{
					lines.Add(line);
				}
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			var session = new Session(Console.Out);
			session.Start();
			session.Run(lines);
			Environment.Exit(0);
		}
	}
}

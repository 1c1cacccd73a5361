// Plain stand-in of the account, chat and game server: the threads the project's libraries ask for.
using System;
using System.Threading;
using DalsaNia.CommonTypes.CpdrDependencies;

namespace TGServer
{
	public class ServerThreading : IThreading
	{
		public void CreateThread(Action action)
		{
			new Thread(() => action()) { IsBackground = true }.Start();
		}

		public void QueueWorkItem(Action action)
		{
			ThreadPool.QueueUserWorkItem(o => action());
		}

		public void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		public int GetCurrentThreadId()
		{
			return Thread.CurrentThread.ManagedThreadId;
		}
	}
}

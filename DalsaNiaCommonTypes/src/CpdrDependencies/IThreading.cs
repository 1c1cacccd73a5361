/*
 * Platform threading services: start a thread, queue work, sleep, get thread id.
 */
using System;

namespace DalsaNia.CommonTypes.CpdrDependencies
{
	public interface IThreading
	{
		void CreateThread(Action action);
		void QueueWorkItem(Action action);
		void Sleep(int milliseconds);
		int GetCurrentThreadId();
	}
}

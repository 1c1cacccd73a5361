/*
 * Writes errors to standard error; an exception is logged as its full ToString text.
 */
using System;

namespace DalsaNia.CommonTypes.CpdrDependencies
{
	public class Logger
	{
		public void LogError(Exception exception)
		{
			LogError(exception.ToString());
		}

		public void LogError(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}

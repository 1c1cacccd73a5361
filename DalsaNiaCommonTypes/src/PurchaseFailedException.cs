/*
 * An exception carrying a purchase failure's message, optionally wrapping the exception that
 * caused it.
 */
using System;

namespace DalsaNia.CommonTypes
{
	public class PurchaseFailedException : Exception
	{
		public PurchaseFailedException(string message)
			: base(message)
		{
		}

		public PurchaseFailedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

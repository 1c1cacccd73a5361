/*
 * Exception for a service answer that carried the not-authorized error code.
 */
using System;

namespace DalsaNia.CommonTypes.CpdrDependencies.Exceptions
{
	public class NotAuthorizedException : Exception
	{
		public NotAuthorizedException(string message)
			: base(message)
		{
		}
	}
}

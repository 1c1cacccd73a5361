/*
 * Exception for a failed JSON service call; ErrorCode keeps the numeric code from the answer.
 */
using System;

namespace DalsaNia.CommonTypes.CpdrDependencies.Exceptions
{
	public class JsonPostException : Exception
	{
		public int ErrorCode { get; private set; }

		public JsonPostException(int errorCode, string message)
			: base(message)
		{
			ErrorCode = errorCode;
		}
	}
}

// Plain stand-in of the account server: a failed service call, answered as {"Error":{"Code","Message"}}.
using System;

namespace TGServer
{
	public class ServiceException : Exception
	{
		public int Code { get; private set; }

		public ServiceException(int code, string message)
			: base(message)
		{
			Code = code;
		}
	}
}

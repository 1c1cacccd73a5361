using System;
using System.Linq;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// An entry of the account log; the parameters are ids, levels or coins.
	/// </summary>
	public class UserOperationDto
	{
		public UserOperations Operation { get; set; }
		public DateTime CreatedAt { get; set; }
		public long[] Parameters { get; set; }

		public UserOperation ToOperation()
		{
			return new UserOperation(Operation, CreatedAt, Parameters.Cast<object>().ToArray());
		}
	}
}

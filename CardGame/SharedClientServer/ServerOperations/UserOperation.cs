/*
 * Holds one log entry's operation, time and parameters. GetParamters returns a shallow copy, so
 * changing it leaves the stored array intact.
 */
using System;

namespace CardGame.SharedClientServer.ServerOperations
{
	public class UserOperation
	{
		private readonly object[] _parameters;

		public UserOperation(UserOperations operation, DateTime createdAt, params object[] parameters)
		{
			Operation = operation;
			CreatedAt = createdAt;
			_parameters = parameters;
		}

		public UserOperations Operation { get; private set; }
		public DateTime CreatedAt { get; private set; }

		public object[] GetParamters()
		{
			return (object[])_parameters.Clone();
		}
	}
}

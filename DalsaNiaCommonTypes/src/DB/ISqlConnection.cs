/*
 * Disposable connection that creates commands and begins transactions.
 */
using System;

namespace DalsaNia.CommonTypes.DB
{
	public interface ISqlConnection : IDisposable
	{
		ISqlCommand CreateCommand(string commandText);
		ISqlTransaction BeginTransaction();
	}
}

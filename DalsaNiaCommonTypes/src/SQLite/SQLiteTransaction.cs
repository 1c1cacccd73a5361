/*
 * Runs a transaction as an SQLite savepoint named "save" on the given connection. Commit releases
 * it. Dispose without Commit rolls back to it and then releases it, since rolling back leaves the
 * savepoint open. Either call clears the connection, so the other becomes a no-op.
 */
using System;

using DalsaNia.CommonTypes.DB;

namespace DalsaNia.CommonTypes.SQLite
{
  public class SQLiteTransaction : IDisposable, ISqlTransaction
  {
    private SQLiteConnection _connection;

    private SQLiteTransaction( SQLiteConnection connection )
    {
      _connection = connection;
      // Because every transaction uses the same name, a nested one on the same connection refers
      // to the most recent "save" savepoint.
      using ( SQLiteCommand beginTransaction = _connection.CreateCommand( "SAVEPOINT save" ) )
      {
        beginTransaction.ExecuteNonQuery();
      }
    }

    internal static SQLiteTransaction BeginTransaction( SQLiteConnection connection )
    {
      return new SQLiteTransaction( connection );
    }

    public void Dispose()
    {
      //Rolling back the transaction.  If Commit() has been called before Dispose, _connection is null.
      if ( _connection == null )
        return;
      using ( SQLiteCommand rollbackTransaction = _connection.CreateCommand( "ROLLBACK TO SAVEPOINT save" ) )
      {
        rollbackTransaction.ExecuteNonQuery();
      }
      using ( SQLiteCommand releaseTransaction = _connection.CreateCommand( "RELEASE SAVEPOINT save" ) )
      {
        releaseTransaction.ExecuteNonQuery();
      }
      _connection = null;
    }

    public void Commit()
    {
      //Commit has been already called
      if ( _connection == null )
        return;
      using ( SQLiteCommand endTransaction = _connection.CreateCommand( "RELEASE SAVEPOINT save" ) )
      {
        endTransaction.ExecuteNonQuery();
      }
      _connection = null;
    }
  }
}

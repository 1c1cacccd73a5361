/*
 * Hands out new connections to one database path, each owned by its caller, and copies the
 * database to another file. The in-memory variant keeps one connection open for its whole life,
 * since a shared-cache in-memory database exists only while some connection holds it. Dispose
 * closes that connection and makes later Open calls throw.
 */
using System;

using DalsaNia.CommonTypes.DB;
using DalsaNia.CommonTypes.SQLite.PInvoke;

namespace DalsaNia.CommonTypes.SQLite
{
  public class SQLiteDB : ISqlDB, IDisposable
  {
    private static int _counter = 0;

    private SQLiteConnection _inMemory;
    private string _path;
    private bool _disposed;

    private SQLiteDB()
    {
    }

    public static SQLiteDB Create( string path )
    {
      return new SQLiteDB { _path = path };
    }

    public void BackupTo( string destination, bool vacuum )
    {
      // Total sleep budget for busy or locked steps. Each retry subtracts the milliseconds that
      // Sleep reports, about 50, so after roughly 51 waits the budget goes negative and the backup
      // is abandoned.
      int remainingWaitMilliseconds = 2500;
      using ( SQLiteConnection source = Open() )
      {

        using ( SQLiteConnection destinationConnection = SQLiteConnection.CreateAndOpen( destination ) )
        {
          IntPtr backup = SQLiteConnection.BackupInit( destinationConnection, source );
          while ( true )
          {
            // A page count of -1 asks for all remaining pages in one step. The backup handle is
            // finished on every exit path to release it.
            Results result = SQLiteImports.BackupStep( backup, -1 );
            switch ( result )
            {
            case Results.OK:
            case Results.Busy:
            case Results.Locked:
              remainingWaitMilliseconds -= SQLiteImports.Sleep( 50 );
              if ( remainingWaitMilliseconds < 0 )
              {
                SQLiteImports.BackupFinish( backup );
                throw new InvalidOperationException( "Timeout when performing backup." );
              }
              continue;
            case Results.Done:
              SQLiteImports.BackupFinish( backup );
              if ( vacuum )
              {
                using ( SQLiteCommand vacuumCommand = destinationConnection.CreateCommand( "VACUUM" ) )
                {
                  vacuumCommand.ExecuteNonQuery();
                }
              }
              return;
            }

            SQLiteImports.BackupFinish( backup );
            throw new InvalidOperationException( string.Format( "Unexpected error code returned:{0}.", (int)result ) );
          }
        }
      }
    }

    public static SQLiteDB CreateInMemory()
    {
      // Interlocked.Increment gives each in-memory database a distinct name even across threads,
      // e.g. the first gets "file:sqlitedbinmem1?mode=memory&cache=shared".
      SQLiteDB inMemoryDB = new SQLiteDB { _path = string.Format( "file:sqlitedbinmem{0}?mode=memory&cache=shared", System.Threading.Interlocked.Increment( ref _counter ) ) };
      inMemoryDB._inMemory = SQLiteConnection.CreateAndOpen( inMemoryDB._path );
      return inMemoryDB;
    }

    public SQLiteConnection Open()
    {
      if ( _disposed )
        throw new ObjectDisposedException( "SQLiteDB" );

      return SQLiteConnection.CreateAndOpen( _path );
    }

    public void Dispose()
    {
      if ( _disposed )
        return;

      _disposed = true;
      if ( _inMemory != null )
        _inMemory.Dispose();
    }

    ISqlConnection ISqlDB.Open()
    {
      return Open();
    }
  }
}

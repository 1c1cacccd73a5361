/*
 * Owns one native SQLite database handle, opened in the constructor and closed by Close, Dispose
 * or the finalizer. CreateAndOpen is the public way in: it opens read-write with create and URI
 * names allowed, then sets the temp directory and the busy timeout before returning. Commands and
 * transactions are created against the handle and fail once it is closed. BackupInit starts a copy
 * between two open connections.
 */
using System;
using System.IO;

using DalsaNia.CommonTypes.DB;
using DalsaNia.CommonTypes.SQLite.PInvoke;

namespace DalsaNia.CommonTypes.SQLite
{
  [Flags]
  public enum SQLiteOpenFlags
  {
    ReadOnly = 0x00000001,
    ReadWrite = 0x00000002,
    Create = 0x00000004,
    URI = 0x00000040,
    Memory = 0x00000080,
    FullMutex = 0x00010000,
  }

  public class SQLiteConnection : IDisposable, ISqlConnection
  {
    private IntPtr _connectionHandle;
    public string Path { get; private set; }

    public static int LibraryVersion
    {
      get
      {
        return SQLiteImports.LibVersionNumber();
      }
    }

    private SQLiteConnection( string dataBasePath, SQLiteOpenFlags openFlags )
    {
      Path = dataBasePath;
      byte[] nullTerminatedPath = DataTypeConverter.GetNullTerminatingString( dataBasePath );
      Results result = SQLiteImports.Open( nullTerminatedPath, out _connectionHandle, (int)openFlags, IntPtr.Zero );

      // The handle is closed even on failure, because the native open can return a handle along
      // with an error code. It is then zeroed so that the finalizer does nothing.
      if ( result != Results.OK )
      {
        SQLiteImports.Close( _connectionHandle );
        _connectionHandle = IntPtr.Zero;
        throw SQLiteException.New( result, string.Format( "Could not open database file,\"{0}\": {1}", result, dataBasePath ) );
      }
    }

    ~SQLiteConnection()
    {
      Dispose( false );
    }

    public static SQLiteConnection CreateAndOpen( string dataBasePath )
    {
      if ( string.IsNullOrEmpty( dataBasePath ) )
        throw new ArgumentException( "Must be specified", "connectionString" );

      // URI lets names such as the shared-cache "file:...?mode=memory" paths from SQLiteDB open as
      // in-memory databases. FullMutex lets the handle be used from several threads.
      SQLiteOpenFlags openFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.URI | SQLiteOpenFlags.FullMutex;
      SQLiteConnection result = new SQLiteConnection( dataBasePath, openFlags );
      string tempDirectory = System.IO.Path.GetDirectoryName( dataBasePath );
      if ( tempDirectory != null )
        tempDirectory = tempDirectory.Replace( "'", "''" );
      using ( SQLiteCommand command = result.CreateCommand( string.Format( "PRAGMA temp_store_directory = '{0}'", tempDirectory ) ) )
      {
        command.ExecuteNonQuery();
      }
      // A statement may wait up to 5000 ms for a lock held by another connection before it fails
      // as busy.
      using ( SQLiteCommand command = result.CreateCommand( "PRAGMA busy_timeout = 5000" ) )
      {
        command.ExecuteNonQuery();
      }
      return result;
    }

    public static IntPtr BackupInit( SQLiteConnection destintaion, SQLiteConnection source )
    {
      // Copies the "main" database of source into "main" of the destination. The caller must step
      // and finish the returned handle, as SQLiteDB.BackupTo does. A zero handle means failure,
      // and its code and text are read from the destination connection.
      IntPtr result = SQLiteImports.BackupInit( destintaion._connectionHandle, "main", source._connectionHandle, "main" );
      if ( result == IntPtr.Zero )
        throw SQLiteException.New( SQLiteImports.ErrCode( destintaion._connectionHandle ), DataTypeConverter.GetString( SQLiteImports.Errmsg( destintaion._connectionHandle ) ) );
      return result;
    }

    public SQLiteCommand CreateCommand( string commandText )
    {
      CheckValid();
      return SQLiteCommand.Create( this, _connectionHandle, commandText );
    }

    public SQLiteCommand CreateCommand( string commandText, string parameter1, object value1, string paramter2, object value2 )
    {
      SQLiteCommand result = CreateCommand( commandText );
      result.AddParameter( parameter1, value1 );
      result.AddParameter( paramter2, value2 );
      return result;
    }

    public SQLiteCommand CreateCommand( string commandText, string parameter1, object value1 )
    {
      SQLiteCommand result = CreateCommand( commandText );
      result.AddParameter( parameter1, value1 );
      return result;
    }

    public SQLiteTransaction BeginTransaction()
    {
      return SQLiteTransaction.BeginTransaction( this );
    }

    public void Dispose()
    {
      if ( _connectionHandle == IntPtr.Zero )
        return;
      Dispose( true );
      System.GC.SuppressFinalize( this );
    }

    public void Close()
    {
      if ( _connectionHandle == IntPtr.Zero )
        return;

      try
      {
        // The finally block zeros the handle even when closing fails and throws, so a second Close
        // or the finalizer never closes the handle twice.
        Results closeResult = SQLiteImports.Close( _connectionHandle );
        if ( closeResult != Results.OK )
          throw SQLiteException.New( closeResult, DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) ) );
      }
      finally
      {
        _connectionHandle = IntPtr.Zero;
      }
    }

    protected virtual void Dispose( bool disposing )
    {
      Close();
    }

    private void CheckValid()
    {
      if ( _connectionHandle == IntPtr.Zero )
        throw new System.InvalidOperationException( "Connection already disposed." );
    }

    ISqlCommand ISqlConnection.CreateCommand( string commandText )
    {
      return CreateCommand( commandText );
    }

    ISqlTransaction ISqlConnection.BeginTransaction()
    {
      return BeginTransaction();
    }
  }
}

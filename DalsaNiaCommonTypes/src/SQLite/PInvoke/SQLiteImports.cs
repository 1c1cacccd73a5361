/*
 * Declares the sqlite3 C functions the SQLite wrapper calls through P/Invoke, and lets the runtime
 * find the versioned shared library on Linux. RegisterResolver runs when the module loads and
 * installs Resolve for this assembly. Resolve answers only for the sqlite3 library on Linux and
 * otherwise hands loading back to the runtime's default probing. Connections, statements and
 * backups travel as IntPtr handles, so the wrapper owns closing and finalizing them.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DalsaNia.CommonTypes.SQLite.PInvoke
{
  /// <summary>
  /// The sqlite3 entry points. Text that the wrapper decodes with PtrToStringUni goes through the
  /// UTF-16 variants; file names and SQL go in as null-terminated UTF-8.
  /// </summary>
  internal static class SQLiteImports
  {
    /// <summary>
    /// Every import names this library, so Resolve sees this string as libraryName for each of
    /// them.
    /// </summary>
    private const string Library = "sqlite3";

    // Debian's libsqlite3-0 ships only the versioned name, which the default probing misses.
    [ModuleInitializer]
    internal static void RegisterResolver()
    {
      // A resolver can be set only once per assembly; a second call throws
      // InvalidOperationException.
      NativeLibrary.SetDllImportResolver( typeof( SQLiteImports ).Assembly, Resolve );
    }

    private static IntPtr Resolve( string libraryName, Assembly assembly, DllImportSearchPath? searchPath )
    {
      IntPtr handle;
      // If TryLoad fails, handle stays zero and control falls through.
      if ( libraryName == Library && OperatingSystem.IsLinux() && NativeLibrary.TryLoad( "libsqlite3.so.0", out handle ) )
        return handle;
      // IntPtr.Zero tells the runtime to go on with its default probing.
      return IntPtr.Zero;
    }

    /// <summary>
    /// The version as one integer, major*1000000 + minor*1000 + patch; 3.31.1 gives 3031001.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_libversion_number" )]
    public static extern int LibVersionNumber();

    /// <summary>
    /// flags are SQLITE_OPEN_* bits; zVfs IntPtr.Zero selects the default VFS. db is usually set
    /// even on failure and then still needs Close.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_open_v2" )]
    public static extern Results Open( byte[] filename, out IntPtr db, int flags, IntPtr zVfs );

    /// <summary>
    /// Returns Busy and keeps the connection open while statements or backups on it are not
    /// finalized.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_close" )]
    public static extern Results Close( IntPtr db );

    /// <summary>
    /// UTF-16 text owned by SQLite, valid only until the next call on this connection, so it must
    /// be copied and never freed.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_errmsg16" )]
    public static extern IntPtr Errmsg( IntPtr db );

    [DllImport( Library, EntryPoint = "sqlite3_errcode" )]
    public static extern Results ErrCode( IntPtr db );

    [DllImport( Library, EntryPoint = "sqlite3_changes" )]
    public static extern int Changes( IntPtr db );

    [DllImport( Library, EntryPoint = "sqlite3_sleep" )]
    public static extern int Sleep( int milliseconds );

    /// <summary>
    /// A negative numBytes reads sql up to its terminating zero, and pzTail IntPtr.Zero ignores any
    /// statement after the first. stmt comes back IntPtr.Zero for SQL that holds only whitespace or
    /// comments.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_prepare_v2" )]
    public static extern Results Prepare2( IntPtr db, byte[] sql, int numBytes, out IntPtr stmt, IntPtr pzTail );

    /// <summary>
    /// Row means a result row is ready for the Column calls; Done means the statement has finished.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_step" )]
    public static extern Results Step( IntPtr stmt );

    [DllImport( Library, EntryPoint = "sqlite3_reset" )]
    public static extern Results Reset( IntPtr stmt );

    [DllImport( Library, EntryPoint = "sqlite3_finalize" )]
    public static extern Results Finalize( IntPtr stmt );

    [DllImport( Library, EntryPoint = "sqlite3_clear_bindings" )]
    public static extern Results ClearBindings( IntPtr stmt );

    /// <summary>
    /// Returns 0 when no parameter has the name; the name includes its prefix character, such as :,
    /// @ or $.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_bind_parameter_index" )]
    public static extern int BindParameterIndex( IntPtr stmt, [MarshalAs( UnmanagedType.LPUTF8Str )] string name );

    /// <summary>
    /// Bind indexes start at 1; column indexes start at 0.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_bind_null" )]
    public static extern Results BindNull( IntPtr stmt, int index );

    [DllImport( Library, EntryPoint = "sqlite3_bind_int" )]
    public static extern Results BindInt( IntPtr stmt, int index, int value );

    [DllImport( Library, EntryPoint = "sqlite3_bind_int64" )]
    public static extern Results BindInt64( IntPtr stmt, int index, long value );

    [DllImport( Library, EntryPoint = "sqlite3_bind_double" )]
    public static extern Results BindDouble( IntPtr stmt, int index, double value );

    /// <summary>
    /// n counts bytes, not characters, and a negative n reads to the terminating zero. The
    /// marshalled string lives only for the call, so free must make SQLite copy it.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_bind_text16" )]
    public static extern Results BindText( IntPtr stmt, int index, [MarshalAs( UnmanagedType.LPWStr )] string value, int n, IntPtr free );

    [DllImport( Library, EntryPoint = "sqlite3_bind_blob" )]
    public static extern Results BindBlob( IntPtr stmt, int index, byte[] value, int n, IntPtr free );

    [DllImport( Library, EntryPoint = "sqlite3_column_count" )]
    public static extern int ColumnCount( IntPtr stmt );

    [DllImport( Library, EntryPoint = "sqlite3_column_name16" )]
    public static extern IntPtr ColumnName( IntPtr stmt, int index );

    /// <summary>
    /// The type of the value in the current row, not the column's declared type.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_column_type" )]
    public static extern ColumnTypes ColumnType( IntPtr stmt, int index );

    [DllImport( Library, EntryPoint = "sqlite3_column_int64" )]
    public static extern long ColumnInt64( IntPtr stmt, int index );

    [DllImport( Library, EntryPoint = "sqlite3_column_double" )]
    public static extern double ColumnDouble( IntPtr stmt, int index );

    /// <summary>
    /// Valid until the next Step, Reset or Finalize of the statement.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_column_text16" )]
    public static extern IntPtr ColumnText( IntPtr stmt, int index );

    /// <summary>
    /// Call it after ColumnBlob or ColumnText so the count matches the value those returned.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_column_bytes" )]
    public static extern int ColumnBytes( IntPtr stmt, int index );

    [DllImport( Library, EntryPoint = "sqlite3_column_blob" )]
    public static extern IntPtr ColumnBlob( IntPtr stmt, int index );

    /// <summary>
    /// Returns IntPtr.Zero on failure and leaves the error on the destination connection; names are
    /// schema names such as main.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_backup_init" )]
    public static extern IntPtr BackupInit( IntPtr destDb, [MarshalAs( UnmanagedType.LPUTF8Str )] string destName, IntPtr sourceDb, [MarshalAs( UnmanagedType.LPUTF8Str )] string sourceName );

    /// <summary>
    /// A negative page count copies every remaining page; Done means the copy is complete.
    /// </summary>
    [DllImport( Library, EntryPoint = "sqlite3_backup_step" )]
    public static extern Results BackupStep( IntPtr backup, int pages );

    [DllImport( Library, EntryPoint = "sqlite3_backup_finish" )]
    public static extern Results BackupFinish( IntPtr backup );
  }
}

/*
 * Reads results from a statement handle that belongs to the SQLiteCommand that created it; Dispose
 * does nothing, and the command finalizes the statement. Column names and indexes are captured
 * once at construction, and Read steps the statement. GetValue turns each column's raw value
 * (long, double, string, byte array or null) into the requested type through a static table of
 * converters. A statement with no result columns is treated as a non-query: it exposes one unnamed
 * column whose single row holds the number of changed rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

using DalsaNia.CommonTypes.DB;
using DalsaNia.CommonTypes.SQLite.PInvoke;

namespace DalsaNia.CommonTypes.SQLite
{
  public class SQLiteDataReader : ISqlDataReader, IDisposable
  {
    /// <summary>
    /// The index-to-name map keeps unnamed columns as null entries, while the name-to-index map
    /// holds only named ones. A repeated name maps to its last index, so "SELECT a, a" maps "a" to
    /// 1.
    /// </summary>
    private Dictionary<int, string> _columnIndexToName = new Dictionary<int, string>();
    private Dictionary<string, int> _columnToIndex = new Dictionary<string, int>();

    private IntPtr _statementHandle;
    private IntPtr _connectionHandle;
    private bool _allRead;
    /// <summary>
    /// Set only for a non-query once its single step completes. While set, the next Read returns
    /// false and GetValue returns the count.
    /// </summary>
    private int? _rowsAffected;
    private bool _readingPerformed;
    private bool _nonQuery;

    private SQLiteCommand _command;

    public int ColumnCount { get; private set; }

    /// <summary>
    /// Keyed first by the raw value's runtime type, then by the requested type. It is filled once
    /// in the static constructor and only read afterwards.
    /// </summary>
    private static Dictionary<Type, Dictionary<Type, ConverterDelegate>> _dicConverters;

    private delegate object ConverterDelegate( object input );

    static SQLiteDataReader()
    {
      _dicConverters = new Dictionary<Type, Dictionary<Type, ConverterDelegate>>();

      // Only exactly 1 reads as true; 0, 2 and -1 all read as false.
      AddCovnerter( typeof( Int64 ), typeof( bool ), o => ( (Int64)o ) == 1 );
      AddCovnerter( typeof( Int64 ), typeof( byte ), o => (byte)(Int64)o );

      // These narrowing casts are unchecked, so a stored 4294967297 read as int gives 1.
      AddCovnerter( typeof( Int64 ), typeof( int ), o => (int)(Int64)o );
      AddCovnerter( typeof( Int64 ), typeof( int? ), o => (int)(Int64)o );
      AddCovnerter( typeof( Int64 ), typeof( Int64 ), o => o );

      // Integers read as DateTime are taken as ticks with UTC kind, matching how DateTime and
      // TimeSpan values are bound as ticks.
      AddCovnerter( typeof( Int64 ), typeof( DateTime ), o => new DateTime( (Int64)o,DateTimeKind.Utc ) );
      AddCovnerter( typeof( Int64 ), typeof( TimeSpan ), o => TimeSpan.FromTicks( (Int64)o ) );
      AddCovnerter( typeof( Int64 ), typeof( object ), o => o );

      AddCovnerter( typeof( string ), typeof( string ), o => o );
      AddCovnerter( typeof( string ), typeof( object ), o => o );

      AddCovnerter( typeof( byte[] ), typeof( byte[] ), o => o );
      AddCovnerter( typeof( byte[] ), typeof( object ), o => o );

      AddCovnerter( typeof( double ), typeof( float ), o => (float)(double)o );
      AddCovnerter( typeof( double ), typeof( double ), o => o );
      AddCovnerter( typeof( double ), typeof( decimal ), o => (decimal)(double)o );
      AddCovnerter( typeof( double ), typeof( object ), o => o );

      // A floating value read as DateTime is taken as seconds since the Unix epoch, so 86400.0
      // gives one day after it.
      AddCovnerter( typeof( double ), typeof( DateTime ), o => new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddSeconds( (double)o ) );

    }

    private SQLiteDataReader( SQLiteCommand command, IntPtr statementHandle, IntPtr connectionHandle )
    {
      _command = command;
      _statementHandle = statementHandle;
      _connectionHandle = connectionHandle;

      ColumnCount = SQLiteImports.ColumnCount( statementHandle );

      if ( ColumnCount > 0 )
      {
        for ( int index = 0; index < ColumnCount; index++ )
        {
          IntPtr namePtr = SQLiteImports.ColumnName( statementHandle, index );
          string columnName = null;
          if ( namePtr != IntPtr.Zero )
          {
            columnName = Marshal.PtrToStringUni( namePtr );
            _columnToIndex[ columnName ] = index;
          }
          _columnIndexToName[ index ] = columnName;
        }
      }
      else
      {
        // Statements without result columns still get one column, so that GetValue(0) can return
        // the number of changed rows.
        ColumnCount = 1;  //Non query.
        _columnIndexToName[ 0 ] = null;
        _nonQuery = true;
      }
    }

    internal static SQLiteDataReader Create( SQLiteCommand command, IntPtr statementHandle, IntPtr connectionHandle )
    {
      return new SQLiteDataReader( command, statementHandle, connectionHandle );
    }

    public bool Read()
    {
      if ( _allRead )
        return false;

      // Only the first Read can tell a non-query apart: its Done becomes one row carrying the
      // change count, while a query that ends at once just returns false.
      if ( !_readingPerformed )
      {
        _readingPerformed = true;
        // A failed step throws, here and on the later steps below.
        Results result = SQLiteImports.Step( _statementHandle );
        switch ( result )
        {
        case Results.Row:
          return true;

        case Results.Done:
          if ( _nonQuery )
          {
            _rowsAffected = SQLiteImports.Changes( _connectionHandle );
            return true;
          }
          _allRead = true;
          return false;

        case Results.Error:
        case Results.Constraint:
          throw SQLiteException.New( result, DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) ) );

        default:
          throw SQLiteException.New( result, string.Format( CultureInfo.InvariantCulture, "Result: {0}, Text: {1},DB: {2}", result, DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) ), _command.Connection.Path ) );
        }
      }

      if ( _rowsAffected != null )
      {
        _allRead = true;
        return false;
      }

      Results nextResult = SQLiteImports.Step( _statementHandle );
      // Any result other than Row ends the reader. Done ends it quietly, and other codes throw
      // with the connection's error text.
      if ( nextResult != Results.Row )
      {
        _allRead = true;
        if ( nextResult != Results.Done )
          throw SQLiteException.New( nextResult, DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) ) );
        return false;
      }
      return true;
    }

    public bool IsNull( int columnIndex )
    {
      // Reads the current row directly, without the Read and range checks that GetValue makes.
      return GetValueAsObject( columnIndex ) == null;
    }

    public bool IsNull( string columnName )
    {
      return IsNull( GetColumnIndex( columnName ) );
    }

    public T GetValue<T>( int columnIndex )
    {
      if ( !_readingPerformed )
        throw new InvalidOperationException( "You need to call Read method before trying to read row data." );

      if ( _allRead )
        throw new InvalidOperationException( "No more data available. Read operation already enumerated through all rows." );

      if ( columnIndex < 0 || columnIndex >= ColumnCount )
        throw new ArgumentOutOfRangeException( "No column at given index exists." );

      // For a non-query the stored count is unboxed as T, so T must be int, int? or object; asking
      // for long throws InvalidCastException.
      if ( _rowsAffected != null )
        return (T)(object)_rowsAffected;

      object rawValue = GetValueAsObject( columnIndex );
      // NULL gives default(T): null for reference and nullable types, 0 or false for the others.
      if ( rawValue == null )
        return default( T );

      Type type = rawValue.GetType();

      // The lookup uses the runtime type of the stored value, not a declared column type. A Float
      // column requested as long, or any pair not registered, throws InvalidOperationException.
      if ( !_dicConverters.ContainsKey( type ) || !_dicConverters[ type ].ContainsKey( typeof( T ) ) )
        throw new InvalidOperationException( string.Format( CultureInfo.InvariantCulture, "Convertion from {0} to {1} not supported.", type, typeof( T ).ToString() ) );

      return (T)_dicConverters[ type ][ typeof( T ) ]( rawValue );
    }

    public bool HasName( int columnIndex )
    {
      if ( columnIndex < 0 || columnIndex >= ColumnCount )
        throw new ArgumentOutOfRangeException( string.Format( "No column at given index( {0} ) exists.", columnIndex ) );

      return _columnIndexToName[ columnIndex ] != null;
    }

    public IEnumerable<string> GetColumnNames()
    {
      return _columnIndexToName.Values;
    }

    public string GetColumnName( int columnIndex )
    {
      if ( columnIndex < 0 || columnIndex >= ColumnCount )
        throw new ArgumentOutOfRangeException( string.Format( "No column at given index( {0} ) exists.", columnIndex ) );
      return _columnIndexToName[ columnIndex ];
    }

    public int GetColumnIndex( string columnName )
    {
      if ( !_columnToIndex.ContainsKey( columnName ) )
        throw new ArgumentOutOfRangeException( string.Format( "No column with name( {0} ) exists.", columnName ) );
      return _columnToIndex[ columnName ];
    }

    public T GetValue<T>( string columnName )
    {
      return GetValue<T>( GetColumnIndex( columnName ) );
    }

    public void Dispose()
    {
    }

    private object GetValueAsObject( int columnIndex )
    {
      ColumnTypes type = SQLiteImports.ColumnType( this._statementHandle, columnIndex );
      switch ( type )
      {
      case ColumnTypes.Integer:
        return SQLiteImports.ColumnInt64( this._statementHandle, columnIndex );
      case ColumnTypes.Float:
        return SQLiteImports.ColumnDouble( this._statementHandle, columnIndex );
      case ColumnTypes.Text:
        return Marshal.PtrToStringUni( SQLiteImports.ColumnText( this._statementHandle, columnIndex ) );
      case ColumnTypes.Blob:
        // The blob is copied into a managed array while the row is current. A zero-length blob
        // returns an empty array without reading the native pointer.
        byte[] columnBlob = new byte[ SQLiteImports.ColumnBytes( this._statementHandle, columnIndex ) ];
        if ( columnBlob.Length > 0 )
          Marshal.Copy( SQLiteImports.ColumnBlob( this._statementHandle, columnIndex ), columnBlob, 0, columnBlob.Length );
        return columnBlob;
      case ColumnTypes.Null:
        return null;
      default:
        throw new NotSupportedException( "Column type not supported." );
      }
    }

    private static void AddCovnerter( Type from, Type to, ConverterDelegate converter )
    {
      if ( !_dicConverters.ContainsKey( from ) )
        _dicConverters.Add( from, new Dictionary<Type, ConverterDelegate>() );
      // Add throws on a repeated from/to pair, so each conversion is registered once.
      _dicConverters[ from ].Add( to, converter );
    }
  }
}

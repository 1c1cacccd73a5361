/*
 * Wraps one SQLite statement that is compiled from the command text when the command is built and
 * finalized on Dispose. Named parameters are collected in a dictionary and bound lazily.
 * ExecuteReader resets the statement on every run after the first and rebinds only when the
 * parameters changed since the last run. Each run passes the same statement handle to a new
 * SQLiteDataReader, so running the command again restarts any reader obtained earlier.
 * ExecuteScalar and ExecuteNonQuery are both built on ExecuteReader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.DB;
using DalsaNia.CommonTypes.SQLite.PInvoke;

namespace DalsaNia.CommonTypes.SQLite
{
  public class SQLiteCommand : IDisposable, ISqlCommand
  {
    private IntPtr _connectionHandle;
    private IntPtr _statementHandle;
    /// <summary>
    /// Set after each execution so that the next one resets the statement before stepping it again;
    /// the first execution needs no reset.
    /// </summary>
    private bool _needReset;
    private bool _needBindParameters;

    internal SQLiteConnection Connection { get; private set; }

    private Dictionary<string, object> _parameters = new Dictionary<string, object>();

    private SQLiteCommand( SQLiteConnection connection, IntPtr dbHandle, string commandText )
    {
      _connectionHandle = dbHandle;
      Connection = connection;

      byte[] fixedCommand = DataTypeConverter.GetNullTerminatingString( commandText );
      // The length passed here counts the trailing zero byte, so "SELECT 1" gives 9. On failure
      // the error text is read before any partly built statement is finalized, and the throw means
      // no command with a zero handle is returned.
      Results result = SQLiteImports.Prepare2( _connectionHandle, fixedCommand, fixedCommand.Length, out _statementHandle, IntPtr.Zero );
      if ( result != Results.OK )
      {
        string errorText = DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) );
        if ( _statementHandle != IntPtr.Zero )
          SQLiteImports.Finalize( _statementHandle );
        throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "Failed to prepare statement \"{0}\". Error - {1}.", commandText, errorText ) );
      }
    }

    ~SQLiteCommand()
    {
      Dispose( false );
    }

    internal static SQLiteCommand Create( SQLiteConnection connection, IntPtr connectionHandle, string commandText )
    {
      if ( connectionHandle == IntPtr.Zero )
        throw new System.ArgumentException( "Invalid connection handle." );
      if ( string.IsNullOrEmpty( commandText ) )
        throw new System.ArgumentNullException( "Command text is null or empty." );

      return new SQLiteCommand( connection, connectionHandle, commandText );
    }

    public void Dispose()
    {
      if ( _statementHandle != IntPtr.Zero )
        Dispose( true );
      System.GC.SuppressFinalize( this );
    }

    public void AddParameter( string name, object value )
    {
      _needBindParameters = true;
      // A repeated name replaces the earlier value. Binding happens at the next execution, not
      // here.
      _parameters[ name ] = value;
    }

    public void ClearParamters()
    {
      // This still forces a rebind, so the next execution clears all bindings and, with no
      // parameters left, every placeholder reads as NULL.
      _needBindParameters = true;
      _parameters.Clear();
    }

    public void ExecuteNonQuery()
    {
      ExecuteScalar<object>();
    }

    public T ExecuteScalar<T>()
    {
      using ( SQLiteDataReader reader = ExecuteReader() )
      {
        if ( !reader.Read() )
          return default(T);
        T result = reader.GetValue<T>( 0 );
        while ( reader.Read() );      //Hack. Needed for alter statements merging.
        return result;
      }
    }

    public SQLiteDataReader ExecuteReader()
    {
      CheckValid();

      // Reset rewinds the statement that the previous run left stepped. Bindings survive a reset,
      // which is why rebinding is tracked by its own flag.
      if ( _needReset )
      {
        SQLiteImports.Reset( _statementHandle );
        _needReset = false;
      }
      _needReset = true;

      if ( _needBindParameters )
      {
        // Old bindings are cleared first so that a parameter removed from the dictionary does not
        // keep its previous value.
        SQLiteImports.ClearBindings( _statementHandle );
        BindParamters();
        _needBindParameters = false;
      }

      return SQLiteDataReader.Create( this, _statementHandle, _connectionHandle );
    }

    protected virtual void Dispose( bool disposing )
    {
      if ( _statementHandle == IntPtr.Zero )
        return;

      try
      {
        // A finalize error is logged rather than thrown, so neither Dispose nor the finalizer
        // raises. The finally block zeros the handle even on failure, so any later execution fails
        // in CheckValid.
        Results result = SQLiteImports.Finalize( _statementHandle );
        if ( result != Results.OK )
        {
          string errorText = DataTypeConverter.GetString( SQLiteImports.Errmsg( _connectionHandle ) );
          throw SQLiteException.New( result, errorText );
        }
      }
      catch ( Exception ex )
      {
        Cpdr.Get<Logger>().LogError( "SQLITE_ERROR: " + ex.ToString() );
      }
      finally
      {
        _statementHandle = IntPtr.Zero;
      }
    }

    private void BindParamters()
    {
      foreach ( KeyValuePair<string, object> pair in _parameters )
      {
        // The name is matched exactly as written against the statement's placeholders. A name the
        // statement does not contain yields 0 and is skipped without error.
        int paramterIndex = SQLiteImports.BindParameterIndex( _statementHandle, pair.Key );
        if ( paramterIndex != 0 )
          BindParameter( _statementHandle, paramterIndex, pair.Value );
      }
    }

    private static void BindParameter( IntPtr statementHandle, int index, object value )
    {
      // Each CLR type maps to one SQLite storage class. Small integers and bool become 32-bit
      // ints, with true stored as 1. uint and long become 64-bit, since uint 4000000000 does not
      // fit an int. float, double and decimal become double, time values become tick counts, and
      // byte arrays become blobs. Types not listed, such as char or ulong, throw
      // NotSupportedException.
      if ( value == null )
      {
        SQLiteImports.BindNull( statementHandle, index );
      }
      else if ( value is int )
      {
        SQLiteImports.BindInt( statementHandle, index, (int)value );
      }
      else if ( value is string )
      {
        // Length -1 reads the text up to its terminator, and the -1 destructor tells SQLite to
        // take its own copy of the data.
        SQLiteImports.BindText( statementHandle, index, (string)value, -1, new IntPtr( -1 ) );
      }
      else if ( value is byte || value is ushort || value is sbyte || value is short )
      {
        SQLiteImports.BindInt( statementHandle, index, Convert.ToInt32( value ) );
      }
      else if ( value is bool )
      {
        SQLiteImports.BindInt( statementHandle, index, ( (bool)value ) ? 1 : 0 );
      }
      else if ( value is uint || value is long )
      {
        SQLiteImports.BindInt64( statementHandle, index, Convert.ToInt64( value ) );
      }
      else if ( value is float || value is double || value is decimal )
      {
        SQLiteImports.BindDouble( statementHandle, index, Convert.ToDouble( value ) );
      }
      else if ( value is TimeSpan )
      {
        SQLiteImports.BindInt64( statementHandle, index, ( (TimeSpan)value ).Ticks );
      }
      else if ( value is DateTime )
      {
        SQLiteImports.BindInt64( statementHandle, index, ( (DateTime)value ).Ticks );
      }
      else if ( value is DateTimeOffset )
      {
        SQLiteImports.BindInt64( statementHandle, index, ( (DateTimeOffset)value ).UtcTicks );
      }
      else if ( value is System.Byte[] )
      {
        SQLiteImports.BindBlob( statementHandle, index, (System.Byte[])value, ( (System.Byte[])value ).Length, new IntPtr( -1 ) );
      }
      else if ( value is Guid )
      {
        SQLiteImports.BindText( statementHandle, index, value.ToString(), 72, new IntPtr( -1 ) );
      }
      else
        throw new NotSupportedException( "Cannot store type: " + value.GetType() );
    }

    private void CheckValid()
    {
      if ( _statementHandle == IntPtr.Zero )
        throw new System.InvalidOperationException( "Statement is already finalized." );
    }

    ISqlDataReader ISqlCommand.ExecuteReader()
    {
      return ExecuteReader();
    }
  }
}

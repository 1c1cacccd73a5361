/*
 * An exception that carries the native SQLite result code along with the message; the code is
 * stored as a Results value and exposed as an int through CallResult.
 */
using System;

using DalsaNia.CommonTypes.SQLite.PInvoke;

namespace DalsaNia.CommonTypes.SQLite
{
  public class SQLiteException : Exception
  {
    private Results _internalResult;

    public int CallResult
    {
      get { return (int)_internalResult; }
    }

    protected internal SQLiteException( int result, string message )
      : base( message )
    {
      _internalResult = (Results)result;
    }

    internal static SQLiteException New( Results result, string message )
    {
      return new SQLiteException( (int)result, message );
    }
  }
}

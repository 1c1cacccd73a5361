/*
 * Converts between managed strings and native text: a string becomes a UTF-8 byte array ending in
 * one zero byte, and a native UTF-16 pointer becomes a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DalsaNia.CommonTypes.SQLite.PInvoke
{
  internal static class DataTypeConverter
  {
    public static byte[] GetNullTerminatingString( string str )
    {
      byte[] result = new byte[ Encoding.UTF8.GetByteCount( str ) + 1 ];
      Encoding.UTF8.GetBytes( str, 0, str.Length, result, 0 );
      return result;
    }

    public static string GetString( IntPtr intrPtrString )
    {
      return Marshal.PtrToStringUni( intrPtrString );
    }
  }
}

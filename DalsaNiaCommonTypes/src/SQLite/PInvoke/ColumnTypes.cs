namespace DalsaNia.CommonTypes.SQLite.PInvoke
{
  /// <summary>
  /// The sqlite3 fundamental datatypes that sqlite3_column_type returns.
  /// </summary>
  internal enum ColumnTypes
  {
    Integer = 1,
    Float = 2,
    Text = 3,
    Blob = 4,
    Null = 5,
  }
}

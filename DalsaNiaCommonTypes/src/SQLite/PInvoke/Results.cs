namespace DalsaNia.CommonTypes.SQLite.PInvoke
{
  /// <summary>
  /// The sqlite3 primary result codes the wrapper checks.
  /// </summary>
  internal enum Results
  {
    OK = 0,
    Error = 1,
    Busy = 5,
    Locked = 6,
    Constraint = 19,
    Row = 100,
    Done = 101,
  }
}

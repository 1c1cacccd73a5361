/*
 * Provides two SQLite databases, each created on its first use. The content database is rebuilt
 * once per run: its file under persistentDataPath is deleted, and then the SQL script from
 * StreamingAssets runs statement by statement inside one transaction. The changeable database
 * opens at a fixed path under persistentDataPath. ReplaceChangeableDB overwrites that file with a
 * given byte image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DalsaNia.CommonTypes.SQLite;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// ContentDB is built once a run from the shipped StreamingAssets/ContentDB.sql; ChangeableDB holds
    /// the player's saves under persistentDataPath.
    /// </summary>
    public static class DBHelper
    {
        private static readonly Lazy<SQLiteDB> _contentDB = new Lazy<SQLiteDB>(CreateContentDB);
        /// <summary>
        /// Lazy&lt;T&gt; with only a factory uses thread-safe creation, so the database object is
        /// built once even if first accessed from several threads.
        /// </summary>
        private static readonly Lazy<SQLiteDB> _changeableDB = new Lazy<SQLiteDB>(() => SQLiteDB.Create(ChangeableDBPath));

        public static SQLiteDB ContentDB
        {
            get { return _contentDB.Value; }
        }

        public static SQLiteDB ChangeableDB
        {
            get { return _changeableDB.Value; }
        }

        private static string ChangeableDBPath
        {
            get { return Path.Combine(Application.persistentDataPath, "ChangeableDB.sqlite3"); }
        }

        public static void ReplaceChangeableDB(IEnumerable<byte> data)
        {
            // The byte sequence is gathered into one array, and the file at ChangeableDBPath is
            // replaced as a whole.
            File.WriteAllBytes(ChangeableDBPath, data.ToArray());
        }

        private static SQLiteDB CreateContentDB()
        {
            var path = Path.Combine(Application.persistentDataPath, "ContentDB.sqlite3");
            // File.Delete does nothing when the file is missing. Deleting first means the script
            // runs against an empty database, not against tables left from an earlier run.
            File.Delete(path);
            var db = SQLiteDB.Create(path);
            using (var connection = db.Open())
            using (var transaction = connection.BeginTransaction())
            {
                var statement = new StringBuilder();
                foreach (var line in File.ReadLines(Path.Combine(Application.streamingAssetsPath, "ContentDB.sql")))
                {
                    statement.AppendLine(line);
                    // A statement ends at a line whose last non-space character is ';', and
                    // earlier lines are collected until then. For example, "CREATE TABLE t ("
                    // followed by "id INTEGER);" runs as one command, while trailing text with no
                    // ';' is never executed.
                    if (!line.TrimEnd().EndsWith(";"))
                        continue;

                    using (var command = connection.CreateCommand(statement.ToString()))
                        command.ExecuteNonQuery();
                    statement.Clear();
                }
                // All statements of the script are committed together at the end.
                transaction.Commit();
            }
            return db;
        }
    }
}

/*
 * Exercises the SQLite wrapper: creating a database file, parameterized commands, reading typed
 * values by column name, errors, transactions and backup. Each test creates the same Items table
 * in a new file through CreateWithTable, fills it with Insert and reads single names with
 * ReadName. xUnit creates a new instance for each test, so every test has its own temporary
 * folder, which Dispose deletes.
 */
using System;
using System.IO;
using DalsaNia.CommonTypes.SQLite;
using Xunit;

namespace Tests.CommonTypes
{
	public class SQLiteTests : IDisposable
	{
		private readonly string _folder = Directory.CreateTempSubdirectory("sqlite").FullName;

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		private SQLiteDB CreateWithTable()
		{
			var db = SQLiteDB.Create(Path.Combine(_folder, "test.sqlite3"));
			using(var connection = db.Open())
			using(var command = connection.CreateCommand("CREATE TABLE Items(Id INTEGER PRIMARY KEY, Name TEXT, Price REAL, CreatedAt INTEGER, Data BLOB)"))
			{
				command.ExecuteNonQuery();
			}
			return db;
		}

		/// <summary>
		/// Binds one value of each column type: integer, text, real, UTC date and blob.
		/// </summary>
		private static void Insert(SQLiteConnection connection, int id, string name)
		{
			using(var command = connection.CreateCommand("INSERT INTO Items(Id, Name, Price, CreatedAt, Data) VALUES(@id, @name, @price, @createdAt, @data)"))
			{
				command.AddParameter("@id", id);
				command.AddParameter("@name", name);
				command.AddParameter("@price", 2.5);
				command.AddParameter("@createdAt", new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc));
				command.AddParameter("@data", new byte[] { 0, 1, 255 });
				command.ExecuteNonQuery();
			}
		}

		private static string ReadName(SQLiteConnection connection, int id)
		{
			// Passes the parameter name and value straight to CreateCommand. ReadName returns null
			// when no row matches.
			using(var command = connection.CreateCommand("SELECT Name FROM Items WHERE Id = @id", "@id", id))
			{
				return command.ExecuteScalar<string>();
			}
		}

		[Fact]
		public void WritesAndReadsBackEveryType()
		{
			var db = CreateWithTable();
			using(var connection = db.Open())
			{
				Insert(connection, 1, "Русский текст");
				using(var command = connection.CreateCommand("SELECT * FROM Items WHERE Id = @id", "@id", 1))
				using(var reader = command.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Equal("Русский текст", reader.GetValue<string>("Name"));
					// The integer id reads back as long, and the UTC date compares equal after the
					// round trip.
					Assert.Equal(1L, reader.GetValue<long>("Id"));
					Assert.Equal(2.5, reader.GetValue<double>("Price"));
					Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), reader.GetValue<DateTime>("CreatedAt"));
					Assert.Equal(new byte[] { 0, 1, 255 }, reader.GetValue<byte[]>("Data"));
					// The filter matches one row, so a second Read gives false.
					Assert.False(reader.Read());
				}
			}
		}

		[Fact]
		public void NonQueryCountsChangedRowsAndBadSqlThrows()
		{
			var db = CreateWithTable();
			using(var connection = db.Open())
			{
				Insert(connection, 1, "a");
				Insert(connection, 2, "b");
				using(var command = connection.CreateCommand("UPDATE Items SET Name = 'c'"))
				{
					// ExecuteScalar on an UPDATE returns the number of changed rows, here 2.
					Assert.Equal(2, command.ExecuteScalar<int>());
				}
				// A duplicate primary key throws SQLiteException when executed, while malformed
				// SQL throws ArgumentException already in CreateCommand.
				Assert.Throws<SQLiteException>(() => Insert(connection, 1, "duplicate"));
				Assert.Throws<ArgumentException>(() => connection.CreateCommand("SELEC nothing"));
				// The second row fails as json() takes no plain text: the reader throws rather than end early.
				using(var command = connection.CreateCommand("SELECT CASE WHEN Id = 1 THEN Name ELSE json(Name) END FROM Items ORDER BY Id"))
				using(var reader = command.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Throws<SQLiteException>(() => reader.Read());
				}
			}
		}

		[Fact]
		public void TransactionRollsBackUnlessCommitted()
		{
			var db = CreateWithTable();
			using(var connection = db.Open())
			{
				// Disposing a transaction without Commit rolls back its insert.
				using(connection.BeginTransaction())
				{
					Insert(connection, 1, "rolled back");
				}
				using(var transaction = connection.BeginTransaction())
				{
					Insert(connection, 2, "kept");
					transaction.Commit();
				}
				Assert.Null(ReadName(connection, 1));
				Assert.Equal("kept", ReadName(connection, 2));
			}
		}

		[Fact]
		public void BackupToCopiesTheDatabase()
		{
			var db = CreateWithTable();
			using(var connection = db.Open())
			{
				// The connection is closed before the backup.
				Insert(connection, 1, "copied");
			}
			var backupPath = Path.Combine(_folder, "backup.sqlite3");
			db.BackupTo(backupPath, true);

			using(var connection = SQLiteDB.Create(backupPath).Open())
			{
				Assert.Equal("copied", ReadName(connection, 1));
			}
		}
	}
}

/*
 * Keeps a user's changeable SQLite database backed up to cloud storage from a background loop, and
 * also lets callers force a save or load a stored save by id. Initialize queues Work, which calls
 * WorkCore about every five seconds. WorkCore copies and uploads the database only when its newest
 * change date differs from the one last uploaded and the ten-minute interval has passed. The
 * worker, SaveNow and LoadSave share the _lock object, so uploads and downloads never overlap. The
 * last-uploaded change date is persisted in platform storage as UTC ticks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.SQLite;

using UnityEngine;

namespace Assets.Scripts.UnityHelpers {
	/// <summary>
	/// Синхронизация сохранений.
	/// </summary>
	static class SaveSyncService {
		/// <summary>
		/// Интервал резервного копирования (минут).
		/// </summary>
		const int _backupIntervalMinutes = 10;

		/// <summary>
		/// Serialises the background pass, forced saves and save loading, which all use the cloud
		/// client and the backup file.
		/// </summary>
		static object _lock = new object();

		/// <summary>
		/// Время следующего сохранения.
		/// </summary>
		public static DateTime NextSaveAt { get; private set; }

		/// <summary>
		/// Состояние сервиса.
		/// </summary>
		public static SaveSyncServiceStates State { get; private set; }

		/// <summary>
		/// Текст последней ошибки.
		/// </summary>
		public static string Error { get; private set; }

		/// <summary>
		/// Дата последнего резервного копирования (UTC).
		/// </summary>
		static DateTime LastBackUpAt {
			get {
				var platformStorage = Cpdr.Get<IPlatformStorage>();
				var updatedAt = platformStorage.GetValue<long>("SaveSyncService.LastBackUpAt");

				// A stored 0 means nothing has been uploaded yet, so it maps to MinValue, the same
				// value ReadLastChangeDate returns for an empty change table.
				if (updatedAt == 0) {
					return DateTime.MinValue;
				} else {
					return new DateTime(updatedAt, DateTimeKind.Utc);
				}
			}
			set {
				value = value.ToUniversalTime();

				var platformStorage = Cpdr.Get<IPlatformStorage>();
				platformStorage.SetValue("SaveSyncService.LastBackUpAt", value.Ticks);
			}
		}

		/// <summary>
		/// Инициализация.
		/// </summary>
		public static void Initialize() {
			if (State != SaveSyncServiceStates.NotInitialized) {
				throw new InvalidOperationException("Already initialized.");
			}
			if (Cpdr.Get<IThreading>() == null) {
				throw new InvalidOperationException("Cpdr.Get<IThreading>() is null.");
			}

			// Only NotInitialized allows startup, so a second call throws instead of queuing a
			// second worker loop.
			State = SaveSyncServiceStates.Working;
			Cpdr.Get<IThreading>().QueueWorkItem(Work);
		}

		static void Work() {
			for (; ; ) {
				var waitIntervalMilliseconds = 5 * 1000;

				lock (_lock) {
					try {
						State = SaveSyncServiceStates.Working;
						Error = null;

						// The state is set to Working for the whole pass, then replaced by what
						// WorkCore returns: NotAuthorized, Synced or Waiting.
						State = WorkCore(false);
					} catch (ThreadAbortException) {
						// A thread abort is rethrown so it can end the loop instead of being
						// logged as a sync error.
						throw;
					} catch (Exception ex) {
						State = SaveSyncServiceStates.Error;
						Error = ex.Message;

						Debug.LogError(ex);
						// After a failure the pause grows from 5 to 10 seconds.
						waitIntervalMilliseconds += (5 * 1000);
					}
				}

				Cpdr.Get<IThreading>().Sleep(waitIntervalMilliseconds);
			}
		}

		static SaveSyncServiceStates WorkCore(bool force) {
			var clientTG = ClientTGHelper.Current;
			if (clientTG == null) {
				return SaveSyncServiceStates.NotAuthorized;
			}

			var db = DBHelper.ChangeableDB;
			// DateTime equality compares ticks only, so a database with no recorded changes and no
			// previous upload (both MinValue) counts as synced.
			if ((db == null) || (LastBackUpAt == ReadLastChangeDate(db))) {
				return SaveSyncServiceStates.Synced;
			}
			// NextSaveAt starts at MinValue, so the first upload is never delayed; force skips
			// this check.
			if ((force == false) && (NextSaveAt > DateTime.UtcNow)) {
				return SaveSyncServiceStates.Waiting;
			}

			var dbBackup = BackupDB(db);
			clientTG.SaveToCloud(dbBackup.Bytes);
			// The date read from the backup copy is recorded, not the live one, so changes made
			// during the copy still trigger a later upload.
			LastBackUpAt = dbBackup.From;
			NextSaveAt = DateTime.UtcNow.AddMinutes(_backupIntervalMinutes);
			return SaveSyncServiceStates.Synced;
		}

		static DBBackup BackupDB(SQLiteDB db) {
			string destinatioPath = null;

			ThreadHelper.Invoke(
				delegate {
					destinatioPath = Application.persistentDataPath + "/backup.sqlite3";
				}
			);
			// A leftover file from an earlier pass is removed before the new backup is written to
			// the same path.
			if (File.Exists(destinatioPath)) {
				File.Delete(destinatioPath);
			}

			db.BackupTo(destinatioPath, true);
			var bytes = File.ReadAllBytes(destinatioPath);

			DateTime from;
			using (var backupDb = SQLiteDB.Create(destinatioPath)) {
				// The change date is read from the copy itself, so it matches exactly the bytes
				// being uploaded.
				from = ReadLastChangeDate(backupDb);
			}

			File.Delete(destinatioPath);
			return new DBBackup(from, bytes);
		}

		static DateTime ReadLastChangeDate(SQLiteDB db) {
			// Read date from DB
			using (var connection = db.Open()) {
				using (var command = connection.CreateCommand("SELECT ChangedAt FROM TableChanges ORDER BY ChangedAt DESC LIMIT 1")) {
					using (var reader = command.ExecuteReader()) {
						if (reader.Read()) {
							return reader.GetValue<DateTime>("ChangedAt");
						}
					}
				}
			}

			return DateTime.MinValue;
		}

		/// <summary>
		/// Форсирование сохранения.
		/// </summary>
		public static void SaveNow() {
			SaveSyncServiceStates state;

			lock (_lock) {
				state = WorkCore(true);
			}

			// With force set, WorkCore cannot return Waiting, so any result other than Synced or
			// NotAuthorized is treated as unexpected.
			switch (state) {
				case SaveSyncServiceStates.NotAuthorized:
					throw new Exception("Not authorized.");
				case SaveSyncServiceStates.Synced:
					break;
				default:
					throw new Exception("Unexpected state: " + state + ".");
			}
		}

		/// <summary>
		/// Загрузка сохранения.
		/// </summary>
		/// <param name="id">Идентификатор сохранения.</param>
		/// <param name="dataLoaded">Обработчик завершения загрузки.</param>
		public static void LoadSave(long id, Action<IEnumerable<byte>> dataLoaded) {
			byte[] bytes;
			lock (_lock) {
				var clientTG = ClientTGHelper.Current;
				bytes = clientTG.GetSaveData(id);
			}

			// The callback is passed through ThreadHelper.Invoke after the lock has been released.
			ThreadHelper.Invoke(
				delegate {
					dataLoaded.Invoke(bytes);
				}
			);
		}

		class DBBackup {
			public DBBackup(DateTime from, byte[] bytes) {
				From = from;
				Bytes = bytes;
			}

			public DateTime From { get; private set; }

			public byte[] Bytes { get; private set; }
		}
	}
}

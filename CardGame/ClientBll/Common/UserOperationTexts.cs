/*
 * Looks up the format text of each account-log operation in UserOperationsLang. It keeps one text
 * cache per operation and reuses it on every later call.
 */
using System.Collections.Concurrent;
using CardGame.SharedClientServer.ServerOperations;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// The format texts of the account log (UserOperationsLang), one per operation.
	/// </summary>
	public class UserOperationTexts
	{
		private readonly ISqlDB _contentDB;
		private readonly ConcurrentDictionary<UserOperations, ObjectTextCache> _texts = new ConcurrentDictionary<UserOperations, ObjectTextCache>();

		public UserOperationTexts(ISqlDB contentDB)
		{
			_contentDB = contentDB;
		}

		public string GetFormatText(UserOperations operation)
		{
			// Under contention GetOrAdd may run the factory more than once, but only one cache is
			// stored. The lock then serialises reads from that shared cache.
			var texts = _texts.GetOrAdd(operation, o => ObjectTextCache.Create(_contentDB, (int)o, "UserOperationsLang"));
			lock(texts)
			{
				return texts.Get("FormatText");
			}
		}
	}
}

/*
 * Disposable row reader giving column names and typed values by name.
 */
using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.DB
{
	public interface ISqlDataReader : IDisposable
	{
		bool Read();
		IEnumerable<string> GetColumnNames();
		T GetValue<T>(string columnName);
	}
}

/*
 * Disposable SQL command that takes named parameters and returns a row reader.
 */
using System;

namespace DalsaNia.CommonTypes.DB
{
	public interface ISqlCommand : IDisposable
	{
		void AddParameter(string name, object value);
		ISqlDataReader ExecuteReader();
	}
}

/*
 * Disposable transaction that is finished by calling Commit.
 */
using System;

namespace DalsaNia.CommonTypes.DB
{
	public interface ISqlTransaction : IDisposable
	{
		void Commit();
	}
}

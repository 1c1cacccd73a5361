/*
 * Describes one cloud save as listed by GetSaves: its id, its installation id and its UTC creation
 * time.
 */
using System;

namespace DalsaNia.BasicClientServices
{
	public class SaveInfo
	{
		public long Id { get; private set; }
		public int InstallationId { get; private set; }
		public DateTime CreatedAt { get; private set; }

		public SaveInfo(long id, int installationId, DateTime createdAt)
		{
			Id = id;
			InstallationId = installationId;
			CreatedAt = createdAt;
		}
	}
}

/*
 * Exposes the client version as fixed values, 1.0.0.
 */
namespace CardGame.ClientBll
{
	public static class VersionInfo
	{
		public static int Major { get { return 1; } }
		public static int Minor { get { return 0; } }
		public static int Revision { get { return 0; } }
	}
}

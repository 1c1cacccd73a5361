/*
 * Shortcut that creates a command and binds two named parameters in the given order. The command
 * is returned undisposed, so the caller owns it.
 */
namespace DalsaNia.CommonTypes.DB
{
	public static class ISqlConnectionExtensions
	{
		public static ISqlCommand CreateCommand(this ISqlConnection connection, string commandText, string parameter1, object value1, string parameter2, object value2)
		{
			var command = connection.CreateCommand(commandText);
			command.AddParameter(parameter1, value1);
			command.AddParameter(parameter2, value2);
			return command;
		}
	}
}

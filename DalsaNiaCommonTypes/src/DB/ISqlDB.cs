/*
 * Database handle whose Open yields a disposable connection.
 */
namespace DalsaNia.CommonTypes.DB
{
	public interface ISqlDB
	{
		ISqlConnection Open();
	}
}

/*
 * Typed key-value store supplied by the platform: check, read and write.
 */
namespace DalsaNia.CommonTypes.CpdrDependencies
{
	public interface IPlatformStorage
	{
		bool HasValue(string key);
		T GetValue<T>(string key);
		void SetValue<T>(string key, T value);
	}
}

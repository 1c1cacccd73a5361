/*
 * Pairs a service name with its endpoint; the setters are internal to this assembly.
 */
namespace DalsaNia.BasicClientServices
{
	public class ServiceInfo
	{
		public string Service { get; internal set; }
		public string Endpoint { get; internal set; }
	}
}

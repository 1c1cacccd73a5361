using System.Collections.Generic;

namespace DalsaNia.CommonTypes.CpdrDependencies
{
	public interface IHttpNetworking
	{
		/// <summary>
		/// Posts the body to the URL and returns the body of the answer.
		/// </summary>
		string Post(string url, IEnumerable<KeyValuePair<string, string>> headers, string data);
	}
}

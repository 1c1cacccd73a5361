using System.Collections.Generic;
using DalsaNia.CommonTypes.CpdrDependencies.Exceptions;
using DalsaNia.CommonTypes.Json;

namespace DalsaNia.CommonTypes.CpdrDependencies
{
	/// <summary>
	/// JSON over the registered IHttpNetworking. A service that fails answers
	/// {"Error":{"Code":n,"Message":text}}, which becomes NotAuthorizedException for
	/// ErrorCode.NotAuthorized and JsonPostException for every other code.
	/// </summary>
	public class HttpJsonNetworking
	{
		public JsonNode Post(string url, IEnumerable<KeyValuePair<string, string>> headers, JsonNode data)
		{
			var response = JsonNode.Parse(Cpdr.Get<IHttpNetworking>().Post(url, headers, data.ToString()));

			if(response.HasField("Error"))
			{
				var error = response["Error"];
				if(error["Code"].AsInt == (int)ErrorCode.NotAuthorized)
				{
					throw new NotAuthorizedException(error["Message"].Value);
				}

				throw new JsonPostException(error["Code"].AsInt, error["Message"].Value);
			}

			return response;
		}
	}
}

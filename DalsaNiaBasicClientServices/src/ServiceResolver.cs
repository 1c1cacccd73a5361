/*
 * Resolves service names to endpoint URLs for one application and variant. Create builds the
 * resolver and uses the built-in resolver URL when none is given. The first GetEndpoint call runs
 * EnsureLoaded, which posts the application id and variant once and caches every returned service
 * by name. Later lookups read only that cache.
 */
using System;
using System.Collections.Generic;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.Json;

namespace DalsaNia.BasicClientServices
{
	public class ServiceResolver
	{
		private const string _wellKnownUrl = "https://services.example/api/";
		private const string _relativePath = "serviceresolver/getservices";
		private bool _loaded;
		private string _url;

		public ApplicationsTG Application { get; private set; }

		public string Variant { get; private set; }

		private Dictionary<string, ServiceInfo> _dicServices = new Dictionary<string, ServiceInfo>();

		private ServiceResolver()
		{
		}

		public string GetEndpoint(string service)
		{
			return GetEndpoint(service, true);
		}

		public string GetEndpoint(string service, bool errorIfNotFound)
		{
			EnsureLoaded();
			ServiceInfo serviceInfo;
			_dicServices.TryGetValue(service, out serviceInfo);
			// With errorIfNotFound false, an unknown service yields null instead of an exception.
			if (errorIfNotFound && serviceInfo  == null)
			{
				throw new ArgumentException(string.Format("No info found for service '{0}', variant '{1}'.", service, Variant));
			}
			return serviceInfo != null ? serviceInfo.Endpoint : null;
		}

		public static ServiceResolver Create(ApplicationsTG application)
		{
			return Create(application, null);
		}

		public static ServiceResolver Create(ApplicationsTG application, string variant)
		{
			return Create(application, variant, null);
		}

		public static ServiceResolver Create(ApplicationsTG application, string variant, string serviceResolverUrl)
		{
			// Null and empty both fall back to the built-in resolver URL.
			if (string.IsNullOrEmpty(serviceResolverUrl))
			{
				serviceResolverUrl = _wellKnownUrl;
			}
			return new ServiceResolver
			{
				Application = application,
				Variant = variant ?? string.Empty,
				_url = serviceResolverUrl
			};
		}

		private void EnsureLoaded()
		{
			// _loaded is set only after all services are stored, so a failed request leaves it
			// false and the next call retries.
			if (_loaded)
			{
				return;
			}

			var request = new JsonClass();
			request.Add("ApplicationId", (int)Application);
			request.Add("Variant", Variant);

			// Call the Service Resolver endpoint to get a list of all services.
			var result = Cpdr.Get<HttpJsonNetworking>().Post(_url + _relativePath, new KeyValuePair<string, string>[0], request);

			// Get them into the local dictionary
			foreach (JsonNode nd in result["Services"].AsArray)
			{
				var info = new ServiceInfo();
				info.Service = nd["Service"].Value;
				info.Endpoint = nd["Endpoint"].Value;
				// Indexer assignment lets a later duplicate service name replace the earlier entry
				// instead of throwing.
				_dicServices[info.Service] = info;
			}
			_loaded = true;
		}
	}
}

using System.Collections.Generic;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.CpdrDependencies.Exceptions;
using DalsaNia.CommonTypes.Json;
using Xunit;

namespace Tests.CommonTypes
{
	[Collection("GlobalState")]
	public class HttpJsonNetworkingTests
	{
		private class RecordingHttp : IHttpNetworking
		{
			public string Answer;
			public string Url;
			public string Body;
			public Dictionary<string, string> Headers = new Dictionary<string, string>();

			public string Post(string url, IEnumerable<KeyValuePair<string, string>> headers, string data)
			{
				Url = url;
				Body = data;
				foreach(var header in headers)
				{
					Headers[header.Key] = header.Value;
				}
				return Answer;
			}
		}

		private static RecordingHttp Register(string answer)
		{
			var http = new RecordingHttp { Answer = answer };
			Cpdr.Clear();
			Cpdr.Add<IHttpNetworking>(http);
			return http;
		}

		[Fact]
		public void PostsJsonAndParsesTheAnswer()
		{
			var http = Register("{\"UserId\":42,\"Name\":\"Имя \\\"x\\\"\",\"Ok\":true,\"Gone\":null,\"Items\":[{\"Id\":1},{\"Id\":2}]}");
			var request = new JsonClass();
			request.Add("Email", "a@b.c");
			request.Add("Count", 3);
			request.Add("Big", 12345678901L);
			request.Add("Allow", false);
			var list = new JsonArray();
			list.Add("x");
			request.Add("List", list);

			var answer = Cpdr.Get<HttpJsonNetworking>().Post("http://host/api/Users.Get", new[] { new KeyValuePair<string, string>("Email", "a@b.c") }, request);

			Assert.Equal("http://host/api/Users.Get", http.Url);
			Assert.Equal("a@b.c", http.Headers["Email"]);
			var sent = JsonNode.Parse(http.Body);
			Assert.Equal("a@b.c", sent["Email"].Value);
			Assert.Equal(3, sent["Count"].AsInt);
			Assert.Equal(12345678901L, sent["Big"].AsLong);
			Assert.False(sent["Allow"].AsBool);
			Assert.Equal("x", FirstValue(sent["List"].AsArray));

			Assert.Equal(42L, answer["UserId"].AsLong);
			Assert.Equal("Имя \"x\"", answer["Name"].Value);
			Assert.True(answer["Ok"].AsBool);
			Assert.True(answer.HasField("Gone"));
			Assert.True(answer["Gone"] == null);
			Assert.True(answer["Missing"] == null);
			Assert.Null(answer["Missing"]["Deeper"].Value);
			Assert.False(answer["UserId"] == null);
			var ids = new List<long>();
			foreach(var item in answer["Items"].AsArray)
			{
				ids.Add(item["Id"].AsLong);
			}
			Assert.Equal(new long[] { 1, 2 }, ids);
		}

		private static string FirstValue(JsonArray array)
		{
			foreach(var item in array)
			{
				return item.Value;
			}
			return null;
		}

		[Fact]
		public void MapsServerErrorsToExceptions()
		{
			Register("{\"Error\":{\"Code\":401,\"Message\":\"Wrong password\"}}");
			var notAuthorized = Assert.Throws<NotAuthorizedException>(() => Cpdr.Get<HttpJsonNetworking>().Post("u", new KeyValuePair<string, string>[0], new JsonClass()));
			Assert.Equal("Wrong password", notAuthorized.Message);

			Register("{\"Error\":{\"Code\":" + (int)ErrorCode.PurchaseReceiptIsInvalid + ",\"Message\":\"Bad receipt\"}}");
			var failed = Assert.Throws<JsonPostException>(() => Cpdr.Get<HttpJsonNetworking>().Post("u", new KeyValuePair<string, string>[0], new JsonClass()));
			Assert.Equal((int)ErrorCode.PurchaseReceiptIsInvalid, failed.ErrorCode);
		}
	}
}

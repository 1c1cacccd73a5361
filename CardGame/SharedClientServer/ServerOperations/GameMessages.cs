/*
 * SetContent serializes the body by its runtime type, so members of a derived type are kept. It
 * sets the content length before writing the bytes. GetContent reads the body back with the same
 * options, which leave null members out when writing.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalsaNia.CommonTypes.MessageNetworking;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A game service message's content: its body as UTF-8 JSON.
	/// </summary>
	public static class GameMessages
	{
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

		public static void SetContent(IMQMessage message, object body)
		{
			var bytes = JsonSerializer.SerializeToUtf8Bytes(body, body.GetType(), Options);
			message.ContentLength = bytes.Length;
			message.SetContentBytes(0, bytes);
		}

		public static T GetContent<T>(IMQMessage message)
		{
			return JsonSerializer.Deserialize<T>(message.GetContentBytes().ToArray(), Options);
		}
	}
}

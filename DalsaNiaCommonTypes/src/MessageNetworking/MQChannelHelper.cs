/*
 * Builds and edits the byte layout of a channel's signing secret: base secret, the client's
 * 16-byte value, the 8-byte user id, then 16 bytes for the server's value, all located from the
 * end.
 */
using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	class MQChannelHelper
	{
		/// <summary>
		/// For a 32-byte secret the result is 72 bytes: client value at 32..47, user id at 48..55,
		/// and the server slot at 56..71 left unset. A value of any length other than 16 ends in an
		/// exception.
		/// </summary>
		public static byte[] ConstructSigningSecret(byte[] secret, IEnumerable<byte> counterReplayValue, long userId)
		{
			var signingSecret = new byte[secret.Length + 16 + 8 + 16];
			Array.Copy(secret, signingSecret, secret.Length);
			int i = secret.Length;
			foreach (byte b in counterReplayValue)
			{
				signingSecret[i++] = b;
			}
			if (i != secret.Length + 16)
			{
				throw new ArgumentException("Counter replay value has to be exactly 16 bytes.");
			}
			ByteArrayHelper.WriteLong(signingSecret, secret.Length + 16, userId);
			return signingSecret;
		}

		public static IEnumerable<byte> GetCounterReplayBytes(byte[] signingSecret)
		{
			for (int i = signingSecret.Length - 16 - 8 - 16; i < signingSecret.Length - 8 - 16; ++i)
			{
				yield return signingSecret[i];
			}
		}

		/// <summary>
		/// Overwrites the last 16 bytes in place, so callers rebuild their HMAC afterwards.
		/// </summary>
		public static void SetServerCounterReplayValue(byte[] signingSecret, IEnumerable<byte> serverCounterReplayValue)
		{
			int i = signingSecret.Length - 16;
			foreach (byte b in serverCounterReplayValue)
			{
				signingSecret[i++] = b;
			}
			if (i != signingSecret.Length)
			{
				throw new ArgumentException("Counter replay value has to be exactly 16 bytes.");
			}
		}
	}
}

/*
 * Hashes passwords with MD5 over UTF-8 text and returns Base64, and generates random six-letter
 * passwords.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DalsaNia.CommonTypes
{
	public static class PasswordHelper
	{
		private static string Compute(string strToHash)
		{
			var utf8 = new UTF8Encoding();
			var encodedBytes = utf8.GetBytes(strToHash);
			var md5 = new MD5CryptoServiceProvider();
			return Convert.ToBase64String(md5.ComputeHash(encodedBytes));
		}

		public static string SaltAndCompute(string email, string password)
		{
			// The email is trimmed and upper-cased, so differently cased or padded spellings of
			// one address give the same hash.
			email = email.Trim().ToUpperInvariant();

			return Compute(password + email + "<PASSWORD_SALT>");
		}

		public static string GeneratePassword()
		{
			var password = new StringBuilder();
			var c = 'A';
			using(var rng = new RNGCryptoServiceProvider())
			{
				var randomBytes = new byte[4];
				for(int i = 0; i < 6; i++)
				{
					rng.GetBytes(randomBytes);
					// Each letter is a random 32-bit value modulo 26 added to 'A', giving one of A
					// to Z.
					password.Append((char)(c + BitConverter.ToUInt32(randomBytes, 0) % 26));
				}
			}

			return password.ToString();
		}
	}
}

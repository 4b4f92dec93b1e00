using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashing helpers.
/// </summary>
public static class CryptoUtilities
{
	/// <summary>The SHA-256 hash of the text's UTF-8 bytes, as 64 lowercase hex digits (null for null).</summary>
	public static string hash_sha256(string text)
	{
		if (text == null)
		{
			return null;
		}

		byte[] hash = sha256(Encoding.UTF8.GetBytes(text));
		StringBuilder builder = new StringBuilder(hash.Length * 2);
		for (int i = 0; i < hash.Length; ++i)
		{
			builder.Append(hash[i].ToString("x2"));
		}
		return builder.ToString();
	}

	/// <summary>The SHA-256 hash of the bytes.</summary>
	public static byte[] sha256(byte[] data)
	{
		using (SHA256 algorithm = SHA256.Create())
		{
			return algorithm.ComputeHash(data);
		}
	}
}

using System.Text;

/// <summary>
/// The game's encryption keys: a 256-bit key and a 128-bit initialization vector derived from the game's name, set up
/// once at start.
/// </summary>
public static class DataEncryptor
{
#region Constants

	private const string KEY_SALT = "::CryptoKey";
	private const string IV_SALT = "::CryptoIV";
	private const int IV_LENGTH = 16;

#endregion

#region Properties

	public static bool IsInitialized { get; private set; }
	public static byte[] Key { get; private set; }
	public static byte[] IV { get; private set; }

#endregion

	/// <summary>Derives the key and the initialization vector (once).</summary>
	public static void init_crypto_keys()
	{
		if (IsInitialized)
		{
			return;
		}

		Key = CryptoUtilities.sha256(Encoding.UTF8.GetBytes(Main.GAME_NAME + KEY_SALT));

		byte[] iv = new byte[IV_LENGTH];
		System.Array.Copy(CryptoUtilities.sha256(Encoding.UTF8.GetBytes(Main.GAME_NAME + IV_SALT)), iv, IV_LENGTH);
		IV = iv;

		IsInitialized = true;
	}
}

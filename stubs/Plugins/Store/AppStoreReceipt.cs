// Stand-in for the app store's purchase receipt: the proof of a paid purchase (see AppStore).

public sealed class AppStoreReceipt
{
	public string Sku { get; internal set; }
	public string TransactionID { get; internal set; }
	/// <summary>The store's proof of payment, as JSON text, for the game server to check (AppStore.verify_receipt).</summary>
	public string Receipt { get; internal set; }
}

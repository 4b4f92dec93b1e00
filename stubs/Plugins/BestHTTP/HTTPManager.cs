// Stand-in for BestHTTP's HTTPManager: only its global settings that the game sets. Nothing goes over the network here, so there is no TLS to choose.
namespace BestHTTP
{
	public static class HTTPManager
	{
		/// <summary>Whether new requests use BestHTTP's own TLS implementation instead of the platform's; kept as set.</summary>
		public static bool UseAlternateSSLDefaultValue { get; set; }
	}
}

// Stand-in for the Facebook SDK's MiniJSON namespace: a file imports it but uses none of its types; this empty marker only makes the namespace exist.
namespace Facebook.MiniJSON
{
	public static class FacebookMiniJSONNamespaceMarker
	{
	}
}

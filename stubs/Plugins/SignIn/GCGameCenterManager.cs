// Stand-in for the GC framework's Game Center sign-in manager: the player is signed in to the local account made from the device's id.
public static class GCGameCenterManager
{
	public static string UserID { get { return GCSocialUser.local("G:").Id; } }
}

// Stand-in for CoreTech's AndroidDangerousPermissions: the Android runtime permissions that the game asks for.
namespace CoreTech.NativeUtilities
{
	public enum AndroidDangerousPermissions
	{
		READ_PHONE_STATE
	}
}

// Stand-in for the GC social framework's signed-in user: here a local account made from the device's id (DeviceUtilities), one per sign-in service.
public sealed class GCSocialUser
{
	private static readonly System.Collections.Generic.Dictionary<string, GCSocialUser> s_users = new System.Collections.Generic.Dictionary<string, GCSocialUser>();

	private GCSocialUser(string id)
	{
		Id = id;
	}

	/// <summary>The user's id at the sign-in service.</summary>
	public string Id { get; private set; }

	/// <summary>This device's local account at the service whose ids start with that prefix.</summary>
	internal static GCSocialUser local(string service_prefix)
	{
		string id = service_prefix + DeviceUtilities.vendor_id;
		if (!s_users.TryGetValue(id, out GCSocialUser user))
			s_users[id] = user = new GCSocialUser(id);
		return user;
	}
}

using UnityEngine;

/// <summary>
/// The application's version and build revision, read from the AppInfo asset in Resources.
/// </summary>
public class AppInfo : ScriptableObject
{
	#region Constants
	private const string ASSET_FILE_NAME = "AppInfo";
	#endregion

	#region Fields
	[SerializeField] private float m_version;
	[SerializeField] private int m_revision;

	private static AppInfo s_instance;
	#endregion

	#region Properties
	public static AppInfo Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Resources.Load(ASSET_FILE_NAME) as AppInfo;
			}
			return s_instance;
		}
	}

	public float Version
	{
		get { return m_version; }
	}

	public int Revision
	{
		get { return m_revision; }
	}
	#endregion
}

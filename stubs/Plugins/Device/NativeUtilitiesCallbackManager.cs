// Stand-in for CoreTech's NativeUtilitiesCallbackManager: the GameObject through which the device's native code answers the game (UnitySendMessage).
// Made on demand (or found in the scene); the device's answer to the advertiser-id request it makes when it wakes arrives in its first Update
// after it is enabled, on a later frame, and DeviceUtilities reports it.
using UnityEngine;

namespace CoreTech.NativeUtilities
{
	public class NativeUtilitiesCallbackManager : MonoBehaviour
	{
		private static NativeUtilitiesCallbackManager s_instance;

		public static NativeUtilitiesCallbackManager Instance
		{
			get
			{
				wake();
				return s_instance;
			}
		}

		/// <summary>Makes the manager where the scene has none (a new run of the engine has none until then).</summary>
		internal static void wake()
		{
			if (s_instance == null)
				new GameObject("NativeUtilitiesCallbackManager").AddComponent<NativeUtilitiesCallbackManager>();
		}

		/// <summary>True once the device's advertiser id reached the game in this run.</summary>
		internal bool AdvertiserIDDelivered { get; private set; }

		private void Awake()
		{
			if (s_instance != null && s_instance != this)
			{
				Destroy(this);
				return;
			}
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		private void Update()
		{
			if (AdvertiserIDDelivered)
				return;
			AdvertiserIDDelivered = true;
			DeviceUtilities.advertiser_id_received();
		}
	}
}

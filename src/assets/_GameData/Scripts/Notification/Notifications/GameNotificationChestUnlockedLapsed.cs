/*
 * Follow-up chest notification that fires a set number of seconds after the first unlocking ranked
 * chest finishes. Its type and delay are serialized fields set on each component. It is gated by
 * the same AB switch as the plain chest-unlocked notification and shows the same text.
 */
using System.Linq;
using UnityEngine;

//-----------------------------------------------
public class GameNotificationChestUnlockedLapsed : GameNotificationBase
{
	/// <summary>
	/// Stays Invalid unless set on the component. get_notification matches on this value, so each
	/// component needs its own type.
	/// </summary>
	[SerializeField] NotificationType m_notification_type = NotificationType.Invalid;

	[SerializeField] double m_lapse_seconds;

	public override bool IsSchedulable {
		get {
			return
				Main.IsServerDataLoaded &&
				ABVariables.NOTIFICATIONS_LOCAL_CHEST_UNLOCKED.Value &&
				Chest != null;
		}
	}

	public override NotificationType NotificationType { get { return m_notification_type; } }
	public override System.DateTime OriginalFireTime {
		get {
			ChestBase chest = Chest;
			if (chest == null)
			{
				return System.DateTime.MaxValue;
			}

			// The remaining unlock time plus the configured lapse. For example, 3600 seconds left
			// and m_lapse_seconds of 7200 fires three hours from now.
			return System.DateTime.Now.AddSeconds(chest.UnlockSecondsRemaining + m_lapse_seconds);
		}
	}

	public override string TickerText {
		get {
			ChestBase chest = Chest;
			if (chest == null)
			{
				return "ERROR, no valid chest";
			}

			return Localization.Format("NOTIFICATION_ALERT_BODY_TEXT_CHEST_UNLOCKED", chest.DisplayName);
		}
	}

	ChestBase Chest { get { return MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault(x => x != null && x.IsUnlocking); } }

	//-----------------------------------------------
}

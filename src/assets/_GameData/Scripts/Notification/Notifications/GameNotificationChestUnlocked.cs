/*
 * Notifies the player when a ranked chest finishes unlocking. It uses the first non-null ranked
 * chest that is currently unlocking and fires when that chest's remaining unlock seconds run out.
 * With no such chest it is not schedulable, and its fire time is DateTime.MaxValue.
 */
using System.Linq;

//-----------------------------------------------
public class GameNotificationChestUnlocked : GameNotificationBase
{
	public override bool IsSchedulable {
		get {
			return
				Main.IsServerDataLoaded &&
				ABVariables.NOTIFICATIONS_LOCAL_CHEST_UNLOCKED.Value &&
				Chest != null;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.ChestUnlocked; } }
	public override System.DateTime OriginalFireTime {
		get {
			ChestBase chest = Chest;
			if (chest == null)
			{
				// MaxValue is the value the manager treats as "cancel instead of schedule".
				return System.DateTime.MaxValue;
			}

			return System.DateTime.Now.AddSeconds(chest.UnlockSecondsRemaining);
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

	/// <summary>
	/// Takes the first match in ranked order. If several chests could match, only the first one
	/// found counts.
	/// </summary>
	ChestBase Chest { get { return MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault(x => x != null && x.IsUnlocking); } }

	//-----------------------------------------------
}

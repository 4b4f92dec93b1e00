//-----------------------------------------------
public class GameNotificationFreeChestAvailable : GameNotificationBase
{
	public override bool IsSchedulable {
		get {
			if (!Main.IsServerDataLoaded)
			{
				return false;
			}

			// Finds the first unlocking free chest. Schedulable only when such a chest exists and
			// still has time left, so an already-ready chest does not trigger it.
			ChestFree chest_free = MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.Find(x => { return x.IsUnlocking; });

			return ABVariables.NOTIFICATIONS_LOCAL_FREE_CHEST_READY.Value && chest_free != null && chest_free.UnlockSecondsRemaining > 0;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.FreeChestAvailable; } }
	public override System.DateTime OriginalFireTime {
		get {
			ChestFree chest_free = MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.Find(x => { return x.IsUnlocking; });

			System.DateTime date = System.DateTime.Now;
			// With no unlocking free chest, Main.SecondsUntilMidnight is used instead.
			// IsSchedulable is false in that case, so update_notification_fire_times never
			// schedules from this fallback.
			return date.AddSeconds(chest_free != null ? chest_free.UnlockSecondsRemaining : Main.SecondsUntilMidnight);
		}
	}

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_FREE_CHEST_AVAILABLE", false); } }
}

//-----------------------------------------------
public class GameNotificationNoChestUnlocking : GameNotificationBase
{
	const double FIRE_TIME_DELAY_MINUTES = 5.0;

	/// <summary>
	/// Schedulable when the player has a locked ranked chest but none unlocking, as a reminder to
	/// start one.
	/// </summary>
	public override bool IsSchedulable {
		get {
			return
				Main.IsServerDataLoaded &&
				ABVariables.NOTIFICATIONS_LOCAL_FORGOT_CHEST.Value &&
				CanPlayerUnlockChest;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.NoChestUnlocking; } }
	/// <summary>
	/// Recomputed from the current time on each read, so every reschedule moves it five minutes
	/// past that moment.
	/// </summary>
	public override System.DateTime OriginalFireTime { get { return System.DateTime.Now.AddMinutes(FIRE_TIME_DELAY_MINUTES); } }

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_NO_CHEST_UNLOCKING", false); } }

	/// <summary>
	/// Returns false as soon as any ranked chest is unlocking, wherever it sits in the array.
	/// Otherwise it returns true if at least one non-null chest is locked, and false for an empty
	/// or all-null array.
	/// </summary>
	bool CanPlayerUnlockChest {
		get {
			bool locked_chest_available = false;

			for (int i = 0; i < MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.Length; ++i)
			{
				ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[i];
				if (chest == null)
				{
					continue;
				}

				if (chest.IsUnlocking)
				{
					return false;
				}

				if (!locked_chest_available && chest.IsLocked)
				{
					locked_chest_available = true;
				}
			}

			return locked_chest_available;
		}
	}
}

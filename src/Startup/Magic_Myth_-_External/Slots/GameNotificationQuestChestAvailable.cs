/*
 * Describes the local notification for a quest chest that is still unlocking: it may be scheduled
 * only once server data is loaded, the NOTIFICATIONS_LOCAL_QUEST_CHEST_READY flag is on and
 * ChestManager holds a quest chest with unlock seconds left.
 */
using System;

public class GameNotificationQuestChestAvailable : GameNotificationBase
{
	public GameNotificationQuestChestAvailable()
	{
	}

	public override bool IsSchedulable 
	{
		get 
		{
			// Don't allow the notification until the server data has been loaded.
			if (Main.IsServerDataLoaded == false)
				return false;
			ChestQuest quest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
			return ABVariables.NOTIFICATIONS_LOCAL_QUEST_CHEST_READY.Value && quest != null && quest.UnlockSecondsRemaining > 0;
		}
	}

	public override DateTime OriginalFireTime
	{
		get 
		{
			ChestQuest quest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
			// The notification fires when the unlock countdown ends, so 90 seconds remaining fires
			// 90 seconds from now. With no quest chest it falls back to midnight.
			return DateTime.Now.AddSeconds(quest != null ? quest.UnlockSecondsRemaining:Main.SecondsUntilMidnight);
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.QuestChestAvailable; } }
	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_QUEST_CHEST_AVAILABLE"); } }
}

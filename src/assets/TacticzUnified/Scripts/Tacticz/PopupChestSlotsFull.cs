/// <summary>
/// Confirmation popup for full chest slots whose warning stops after a limited number of shows:
/// each on_show_start increments a count kept in player settings, and
/// ShouldShowChestSlotsFullWarning is true only while the A/B flag is on and that count is at most
/// 5, so counts 0 through 5 pass and 6 does not.
/// </summary>
public class PopupChestSlotsFull : PopupConfirmation
{
	private const string CHEST_SLOTS_FULL_WARNING_COUNT_SAVE_KEY = "PopupChestSlotsFull::ChestSlotsFullWarningCount";

	private const int NUM_CHEST_SLOTS_FULL_WARNINGS = 5;

	public static bool ShouldShowChestSlotsFullWarning
	{
		get
		{
			return ABVariables.CHEST_FULL_DISPLAY.Value && PopupChestSlotsFull.ChestSlotsFullWarningCount <= PopupChestSlotsFull.NUM_CHEST_SLOTS_FULL_WARNINGS;
		}
	}

	private static int ChestSlotsFullWarningCount
	{
		get
		{
			return Main.PlayerSettingsManager.get_int("PopupChestSlotsFull::ChestSlotsFullWarningCount", 0);
		}
		set
		{
			Main.PlayerSettingsManager.set_int("PopupChestSlotsFull::ChestSlotsFullWarningCount", value);
		}
	}

	public static void patch_save_data()
	{
		Main.PlayerSettingsManager.copy_from_local_save<int>("PopupChestSlotsFull::ChestSlotsFullWarningCount", false);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		PopupChestSlotsFull.ChestSlotsFullWarningCount++;
	}
}

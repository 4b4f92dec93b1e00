using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Before a battle: "your deck has upgrades ready", with the active deck's cards that the player can upgrade now. The
/// player upgrades them (the card collection) or battles anyway. It shows at most TUTORIAL_UPGRADE_WARNING_SHOW_LIMIT
/// times, then waits COOLDOWN_SESSIONS sessions and COOLDOWN_SECONDS before it may show again.
/// </summary>
public class PopupUpgradesReady : PopupBase
{
	#region Constants
	private const int COOLDOWN_SESSIONS = 3;
	private const double COOLDOWN_SECONDS = 86400.0;

	private const string SETTINGS_KEY_COOLDOWN_END = "PopupUpgradesReady::CooldownEnd";
	private const string SETTINGS_KEY_NEXT_AVAILABLE_SESSION = "PopupUpgradesReady::NextAvailableSession";
	private const string SETTINGS_KEY_SHOW_COUNT = "PopupUpgradesReady::ShowCount";
	#endregion

	#region Events
	/// <summary>The player chose to battle anyway, in that game mode.</summary>
	public static event Action<GameMode> on_popup_upgrades_ready_battle_clicked_event;
	#endregion

	#region Fields
	[SerializeField] private WidgetCardSlot[] m_card_slots;
	[SerializeField] private UILabel m_label_description;

	private GameMode m_game_mode;
	#endregion

	#region Properties
	/// <summary>Until when the popup rests after showing.</summary>
	public static DateTime CooldownEnd
	{
		get { return Main.PlayerSettingsManager.get_date_time(SETTINGS_KEY_COOLDOWN_END, DateTime.MinValue); }
		set { Main.PlayerSettingsManager.set_date_time(SETTINGS_KEY_COOLDOWN_END, value); }
	}

	/// <summary>The first session in which the popup may show again.</summary>
	public static int NextAvailableSession
	{
		get { return Main.PlayerSettingsManager.get_int(SETTINGS_KEY_NEXT_AVAILABLE_SESSION, 0); }
		set { Main.PlayerSettingsManager.set_int(SETTINGS_KEY_NEXT_AVAILABLE_SESSION, value); }
	}

	/// <summary>How many times the popup has shown.</summary>
	public static int ShowCount
	{
		get { return Main.PlayerSettingsManager.get_int(SETTINGS_KEY_SHOW_COUNT, 0); }
		set { Main.PlayerSettingsManager.set_int(SETTINGS_KEY_SHOW_COUNT, value); }
	}
	#endregion

	#region Methods
	/// <summary>Whether the popup may show now: under its show limit, past its cooldowns, and with an upgrade ready in the active deck.</summary>
	public static bool can_show()
	{
		if (ShowCount >= ABVariables.TUTORIAL_UPGRADE_WARNING_SHOW_LIMIT.Value)
		{
			return false;
		}

		if (Main.Session < NextAvailableSession || Main.Date < CooldownEnd)
		{
			return false;
		}

		return get_upgradeable_cards().Count > 0;
	}

	/// <summary>Shows the popup before a battle of that game mode, and starts its cooldowns.</summary>
	public void show(GameMode game_mode)
	{
		m_game_mode = game_mode;

		ShowCount = ShowCount + 1;
		NextAvailableSession = Main.Session + COOLDOWN_SESSIONS;
		CooldownEnd = Main.Date.AddSeconds(COOLDOWN_SECONDS);

		show(UIShowSource.Untracked);
	}

	public void on_battle_click()
	{
		dismiss();

		if (on_popup_upgrades_ready_battle_clicked_event != null)
		{
			on_popup_upgrades_ready_battle_clicked_event(m_game_mode);
		}
	}

	public void on_upgrade_click()
	{
		dismiss();
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenCardCollection>().show(UIShowSource.Untracked);
	}

	public override void localize_strings()
	{
		base.localize_strings();

		if (m_label_description != null)
		{
			m_label_description.text = Localization.Format("DESCRIPTION_UPGRADES_READY", get_upgradeable_cards().Count);
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		List<CardInventory> cards = get_upgradeable_cards();
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].set_card(i < cards.Count ? cards[i].Card : null, false);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].reset();
		}
	}

	/// <summary>The active deck's cards that the player can upgrade (and pay for) now.</summary>
	private static List<CardInventory> get_upgradeable_cards()
	{
		List<CardInventory> cards = new List<CardInventory>();
		if (Main.DeckManager == null || Main.DeckManager.ActiveDeck == null || Main.CardManager == null || Main.CardManager.Inventory == null)
		{
			return cards;
		}

		foreach (CardReferenceBase card in Main.DeckManager.ActiveDeck.Cards)
		{
			CardInventory inventory;
			if (card != null && Main.CardManager.Inventory.TryGetValue(card.BaseID, out inventory) && inventory.CanPurchaseUpgrade)
			{
				cards.Add(inventory);
			}
		}
		return cards;
	}
	#endregion
}

using UnityEngine;

/// <summary>
/// Announces the clan that the player just created: its emblem and name rise up for a moment, then the popup goes.
/// PopupManager sets PendingClan when a clan is created and shows it among the pending popups once a main screen shows.
/// </summary>
public class PopupTextUpClanCreated : PopupBase
{
	#region Fields
	[SerializeField] private UILabel m_label_clan_name;
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private UISprite m_sprite_clan_emblem;
	[SerializeField] private float m_display_duration = 2.5f;

	private Clan m_clan;
	private Coroutine m_dismiss_coroutine;
	#endregion

	#region Properties
	/// <summary>The created clan, waiting to be announced.</summary>
	public static Clan PendingClan { get; set; }
	#endregion

	#region Methods
	public static bool show_if_pending()
	{
		if (PendingClan == null)
		{
			return false;
		}

		if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle)
		{
			return false;
		}

		if (Main.BattleManager.IsMatchMaking)
		{
			return false;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupTextUpClanCreated>().show(PendingClan);
		PendingClan = null;
		return true;
	}

	public void show(Clan clan)
	{
		if (clan == null || !clan.IsValid)
		{
			return;
		}

		m_clan = clan;
		show();
	}

	public override void localize_strings()
	{
		base.localize_strings();

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get("PHRASE_CLAN_CREATED");
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		localize_strings();

		if (m_label_clan_name != null)
		{
			m_label_clan_name.text = m_clan.ClanName;
		}

		if (m_sprite_clan_emblem != null)
		{
			m_sprite_clan_emblem.spriteName = m_clan.ClanEmblem.ID;
		}

		m_dismiss_coroutine = GameHelper.wait_to_call(this, dismiss, m_display_duration);
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		if (m_dismiss_coroutine != null)
		{
			StopCoroutine(m_dismiss_coroutine);
			m_dismiss_coroutine = null;
		}
		m_clan = null;
	}
	#endregion
}

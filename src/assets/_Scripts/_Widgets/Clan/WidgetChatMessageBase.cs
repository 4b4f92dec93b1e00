/*
 * Base for every clan chat row. populate stores the message, sets the second player's name and
 * both clan icons, then calls localize_strings for the first player's name and role, the message
 * text and the elapsed time. While enabled, localize_strings also reruns on the UI localize event.
 * An info tap fetches that player's profile, then their clan if they have one, and caches both
 * until return_to_pool. Every label and sprite is null-checked, so subclass prefabs may leave any
 * of them unassigned.
 */
using UnityEngine;

public abstract class WidgetChatMessageBase : WidgetTableScrollablePlayerInfo
{
	[SerializeField] protected Transform m_anchor_p1_view_info;
	[SerializeField] protected Transform m_anchor_p2_view_info;
	[SerializeField] protected UILabel m_label_p1_clan_role;
	[SerializeField] protected UILabel m_label_p1_display_name;
	[SerializeField] protected UILabel m_label_p2_display_name;
	[SerializeField] protected UILabel m_label_message;
	[SerializeField] protected UILabel m_label_elapse;
	[SerializeField] protected UISprite m_sprite_p1_clan_icon;
	[SerializeField] protected UISprite m_sprite_p2_clan_icon;
	/// <summary>
	/// Null until populate receives a ChatMessageBase; localize_strings then does nothing.
	/// </summary>
	protected ChatMessageBase m_message;
	private PlayerProfile m_p1_profile;
	private Clan m_p1_clan;
	private PlayerProfile m_p2_profile;
	private Clan m_p2_clan;
	
	public override ISortable Data
	{
		get { return m_message; }
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (m_message == null)
		{
			return;
		}

		ClanRoleType p1_clan_role = m_message.P1ClanRole;
		if (m_label_p1_display_name != null)
		{
			m_label_p1_display_name.text = m_message.P1DisplayNameOrYou;
		}
		if (m_label_p1_clan_role != null)
		{
			switch (p1_clan_role)
			{
			// An Invalid role shows an empty label; every other role is looked up in
			// StringDefinitions' display table.
			case ClanRoleType.Invalid:
				m_label_p1_clan_role.text = string.Empty;
				break;
			default:
				m_label_p1_clan_role.text = StringDefinitions.DISPLAY_NAMES_CLAN_ROLE[p1_clan_role];
				break;
			}
		}
		if (m_label_message != null)
		{
			m_label_message.text = m_message.Message;
		}
		if (m_label_elapse != null)
		{
			// The elapsed time is formatted by build_timer with argument 4 and placed inside the
			// PHRASE_AGO phrase.
			m_label_elapse.text = Localization.Format("PHRASE_AGO", StringDefinitions.build_timer(m_message.Elapsed, 4));
		}
	}

	public override void return_to_pool()
	{
		base.return_to_pool();

		m_p1_profile = null;
		m_p1_clan    = null;
		m_p2_profile = null;
		m_p2_clan    = null;
	}

	public override void populate(ISortable data)
	{
		m_message = data as ChatMessageBase;
		if (m_message == null)
		{
			return;
		}
		if (m_label_p2_display_name != null)
		{
			m_label_p2_display_name.text = m_message.P2DisplayName;
		}
		if (m_sprite_p1_clan_icon != null)
		{
			m_sprite_p1_clan_icon.spriteName = m_message.P1ClanIcon;
		}
		if (m_sprite_p2_clan_icon != null)
		{
			m_sprite_p2_clan_icon.spriteName = m_message.P2ClanIcon;
		}
		localize_strings();
	}

	public void on_view_p1_info_clicked()
	{
		// A cached profile shows the panel at once; otherwise it chains profile lookup, then clan
		// lookup, then display.
		if (m_p1_profile != null)
		{
			show_p1_view_info();
		}
		else
		{
			Main.PlayerProfileManager.get_profile(on_get_p1_profile_result, m_message.P1PlayerTag);
		}
	}

	public void on_view_p2_info_clicked()
	{
		if (m_p2_profile != null)
		{
			show_p2_view_info();
		}
		else
		{
			Main.PlayerProfileManager.get_profile(on_get_p2_profile_result, m_message.P2PlayerTag);
		}
	}

	private void on_get_p1_profile_result(PlayerProfile profile)
	{
		// Cached even when null, so a failed lookup is retried on the next tap.
		m_p1_profile = profile;
		if (profile == null)
		{
			return;
		}
		// A player without a clan is shown immediately with a null clan; otherwise display waits
		// for the clan lookup.
		if (profile.ClanInfo == null)
		{
			show_p1_view_info();
			return;
		}
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan(on_get_p1_clan, profile.ClanInfo.Tag);
	}

	private void on_get_p2_profile_result(PlayerProfile profile)
	{
		m_p2_profile = profile;
		if (profile == null)
		{
			return;
		}
		if (profile.ClanInfo == null)
		{
			show_p2_view_info();
			return;
		}
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan(on_get_p2_clan, profile.ClanInfo.Tag);
	}

	private void on_get_p1_clan(Clan clan)
	{
		m_p1_clan = clan;
		show_p1_view_info();
	}

	private void on_get_p2_clan(Clan clan)
	{
		m_p2_clan = clan;
		show_p2_view_info();
	}

	private void show_p1_view_info()
	{
		// Falls back to this row's own transform when no anchor is assigned.
		Transform anchor = m_anchor_p1_view_info != null ? m_anchor_p1_view_info : transform;
		show_player_view_info<WidgetViewPlayerInfoTop>(anchor, m_p1_profile, m_p1_clan);
	}

	private void show_p2_view_info()
	{
		Transform anchor = m_anchor_p2_view_info != null ? m_anchor_p2_view_info : transform;
		show_player_view_info<WidgetViewPlayerInfoTop>(anchor, m_p2_profile, m_p2_clan);
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Lets open rows re-translate when the language changes; OnDisable removes the handler.
		UIManager.on_localize_strings_event += localize_strings;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UIManager.on_localize_strings_event -= localize_strings;
	}
}

/*
 * Shows an arena preview widget under m_arena_anchor while matchmaking runs. For a clan battle the
 * arena ID comes straight from the battle manager; otherwise the player profile is requested and
 * its arena ID is applied in the callback. set_arena_preview finds the arena and its preview
 * resource, then creates the widget, and dismissing the screen returns it to the pool.
 */
using System.Linq;
using UnityEngine;

/// Screen on which MatchMaking occurs with the current Arena in preview.
public class ScreenMatchMakingArena : ScreenMatchMaking
{
	[SerializeField] private Transform m_arena_anchor;

	private WidgetArenaPreview m_widget_arena_preview;

	//
	// Private Methods
	//

	private void pool_arena_preview() 
	{
		if (m_widget_arena_preview != null)
		{
			m_widget_arena_preview.return_to_pool();
			m_widget_arena_preview = null;
		}
	}

	//
	// Inherited Methods
	//

	protected override void on_show_start()
	{
		base.on_show_start();

		if (Main.BattleManager.IsMatchMakingClanBattle) {
			set_arena_preview(Main.BattleManager.ClanBattleArenaID);
		} else {
			Main.PlayerProfileManager.get_profile(on_get_profile_callback);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		pool_arena_preview();
	}

	private void on_get_profile_callback(PlayerProfile profile)
	{
		set_arena_preview(profile.ArenaID);
	}

	private void set_arena_preview(int arena_id)
	{
		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == arena_id);
		if (arena == null) return;

		ResourceID arena_preview_resource_id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
		if (arena_preview_resource_id == null) return;

		// Any earlier preview is returned first, so m_widget_arena_preview holds at most one
		// widget; if the arena or resource lookup fails above, the existing preview is left as is.
		pool_arena_preview();

		m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(arena_preview_resource_id, m_arena_anchor, true);
		m_widget_arena_preview.gameObject.SetActive(true);
	}
}

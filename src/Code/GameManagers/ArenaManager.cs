/*
 * Loads the arena list with one server request from load(). The answer goes to
 * on_get_arenas_info_result, which builds a fresh list from the entries that apply_data accepts
 * and reports success or failure through on_loaded_event. setup() must run first: it resets the
 * state and subscribes to the battle events. A successful battle init then shows that battle's
 * arena, and quitting the battle returns it to the pool. shutdown() undoes setup and releases any
 * arena still in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The arenas of the trophy ladder (Arenas, in the server's order), loaded from the server (ArenasGetArenasInfo:
/// { "max_time_per_request": 28800, "arenas": [ Arena entry, ... ] }), and the arena that the current battle stands on
/// (CurrentArena: the world object of the battle's arena, made when a battle starts and handed back when it ends).
/// </summary>
public class ArenaManager : MonoBehaviourSingleton<ArenaManager>, IServerDataManager
{
	#region Constants
	private const string KEY_ARENAS = "arenas";
	#endregion

	#region Events
	public event Action<IServerDataManager, bool> on_loaded_event;
	#endregion

	#region Fields
	private List<Arena> m_arenas = new List<Arena>();
	/// <summary>
	/// Set while the request is out, so load() sends only one at a time. It is cleared when the
	/// answer comes back, whether it succeeded or failed.
	/// </summary>
	private bool m_is_loading;
	#endregion

	#region Properties
	public List<Arena> Arenas { get { return m_arenas; } }
	public WorldObjectArena CurrentArena { get; private set; }
	public bool IsReadyToLoad { get { return true; } }
	public bool IsSetup { get; private set; }
	#endregion

	#region IServerDataManager
	public void setup()
	{
		m_arenas = new List<Arena>();
		IsSetup = false;
		m_is_loading = false;
		// Removing before adding keeps a second setup() from subscribing the listeners twice.
		remove_listeners();
		add_listeners();
	}

	public void load()
	{
		// Once loaded, load() does nothing until setup() or shutdown() clears IsSetup.
		if (IsSetup || m_is_loading || !IsReadyToLoad)
		{
			return;
		}

		m_is_loading = true;
		RESTfulServerCallManager.send(RESTfulActionType.ArenasGetArenasInfo, null, on_get_arenas_info_result);
	}

	public void shutdown()
	{
		remove_listeners();
		release_current_arena();
		m_arenas = new List<Arena>();
		IsSetup = false;
		m_is_loading = false;
	}
	#endregion

	#region Methods
	public void localize_strings()
	{
		for (int i = 0; i < m_arenas.Count; ++i)
		{
			m_arenas[i].localize_strings();
		}
	}

	private Arena get_arena(int arena_id)
	{
		for (int i = 0; i < m_arenas.Count; ++i)
		{
			if (m_arenas[i].ID == arena_id)
			{
				return m_arenas[i];
			}
		}
		return null;
	}

	private void add_listeners()
	{
		Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
	}

	private void remove_listeners()
	{
		Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
	}

	/// <summary>Puts the world object of the battle's arena in the scene (none if the arena names no known resource).</summary>
	private void show_arena(int arena_id)
	{
		// Releasing first means a new battle never leaves the previous arena's object in the
		// scene, even when its own arena cannot be shown.
		release_current_arena();

		Arena arena = get_arena(arena_id);
		if (arena == null || string.IsNullOrEmpty(arena.ArenaResourcePath))
		{
			return;
		}

		ResourceID resource_id = ResourceRecords.Instance.get_resource_id(arena.ArenaResourcePath);
		if (resource_id == null)
		{
			return;
		}

		CurrentArena = ResourceManager.create<WorldObjectArena>(resource_id, null, true);
	}

	private void release_current_arena()
	{
		if (CurrentArena != null)
		{
			ResourceManager.return_to_pool(CurrentArena);
		}
		CurrentArena = null;
	}

	private void on_get_arenas_info_result(object obj)
	{
		m_is_loading = false;

		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		List<object> arenas_data = null;
		// On a bad response the previous list and IsSetup stay as they were; only the event
		// reports false.
		if (!RESTfulServerCallManager.validate_response(response, KEY_ARENAS)
			|| !DictHelper.try_get_object(response.ResponseData, KEY_ARENAS, out arenas_data, true))
		{
			if (on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}
			return;
		}

		List<Arena> arenas = new List<Arena>(arenas_data.Count);
		foreach (object arena_data in arenas_data)
		{
			Arena arena = new Arena();
			// Entries that are not dictionaries or lack info or arena_id are dropped; the rest
			// keep the server's order.
			if (arena.apply_data(arena_data as IDictionary))
			{
				arenas.Add(arena);
			}
		}
		// The list is swapped in whole, so readers of Arenas never see it half built.
		m_arenas = arenas;
		IsSetup = true;

		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}

	private void on_battle_init_complete_listener(Battle battle, bool success)
	{
		if (success && battle != null)
		{
			show_arena(battle.ArenaID);
		}
	}

	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		release_current_arena();
	}
	#endregion

	#region Unity
	private void Awake()
	{
		MonoBehaviourSingleton<ArenaManager>.Instance = this;
	}

	private void OnDestroy()
	{
		// Unsubscribes from the static battle events so they keep no reference to a destroyed
		// manager.
		remove_listeners();
	}
	#endregion
}

/*
 * Shows a short pre-battle intro for one battle and then hands that battle to the battle screen.
 * show() sets the arena labels, starts the battle music and plays the intro animation. Update()
 * dismisses the intro when the animation ends, or earlier on a fresh tap that is then released.
 * on_dismiss_start() opens ScreenBattle with the stored battle. If the battle is quit meanwhile,
 * the listener clears the battle first, so the dismiss goes to the home screen instead.
 */
using System.Linq;
using UnityEngine;

public class ScreenBattleIntro : ScreenWorldBase
{
	#region UNITY_INSPECTOR

	[SerializeField]
	protected PlayMusicData m_play_music_battle;

	[SerializeField]
	private UILabel m_label_arena_name;
	
	[SerializeField]
	private UILabel m_label_arena_level;

	#endregion

	private Animation m_animation;

	private Battle m_battle;

	/// <summary>
	/// Becomes true only after a NewTouch seen while the intro plays, so a touch already held when
	/// the screen opens cannot skip it.
	/// </summary>
	private bool m_processed_new_touch;
	
	public override bool navigate_backwards()
	{
		return false;
	}

	public void show(Battle battle)
	{
		// The music starts even when battle is null; its Condition, set in Awake, limits playback
		// to while a battle is running.
		MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_battle);

		m_battle = battle;
		
		if (m_battle == null) return;

		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == m_battle.ArenaID);
		
		if (arena != null)
		{
			m_label_arena_name.text = arena.Name;
			
			// The level label is blanked when it would only repeat the name; if no arena matches,
			// both labels keep their previous text.
			if (arena.Name != arena.DisplayArenaLevel)
			{
				m_label_arena_level.text = arena.DisplayArenaLevel;
			}
			else
			{
				m_label_arena_level.text = string.Empty;
			}
		}
		
		m_processed_new_touch = false;
		
		show(UIShowSource.Untracked);
		
		m_animation.Play();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		Battle.on_battle_quit_event += on_battle_quit_listener;
	}
	
	protected override void remove_listeners()
	{
		base.remove_listeners();

		Battle.on_battle_quit_event -= on_battle_quit_listener;
	}
	
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		if (m_battle != null)
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().show(m_battle);
		}
	}
	
	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		// m_battle is cleared before dismiss() so on_dismiss_start does not open ScreenBattle for
		// a battle that was quit.
		if (!IsShowing) return;

		m_battle = null;

		dismiss();
		
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
	}

	protected override void Update()
	{
		base.Update();

		InputState input_state = MonoBehaviourSingleton<InputHandler>.Instance.InputState;

		if (!m_animation.isPlaying)
		{
			dismiss();
		}
		else if (m_processed_new_touch && input_state == InputState.Release)
		{
			dismiss();
			
			m_animation.Stop();
		}
		else
		{
			// Accumulated with |= so one NewTouch frame is remembered until the later Release.
			m_processed_new_touch |= input_state == InputState.NewTouch;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_animation = GetComponent<Animation>();
		
		m_play_music_battle.Condition = can_play;
	}

	private bool can_play()
	{
		return Main.BattleManager.IsInBattle;
	}
}

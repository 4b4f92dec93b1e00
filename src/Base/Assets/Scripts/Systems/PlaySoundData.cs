using System;
using UnityEngine;

/// <summary>
/// A sound effect set up in the inspector (a component on a prefab that screens, widgets and world objects reference)
/// and played with SoundManager.play_sound(data): the clip variations, volume, delay, looping, the throttle between
/// plays, and the change it makes to the music while it plays (TransitionMusicData). Condition, when set, must hold
/// when the sound starts.
/// </summary>
public class PlaySoundData : MonoBehaviour, ISoundItem
{
	#region Inspector
	[SerializeField, Tooltip("Variations: each play picks one at random")] private AudioClip[] m_audio_clips;
	[SerializeField, Range(0, 1)] private float m_volume = 1f;
	[SerializeField, Tooltip("Seconds before the sound starts")] private float m_delay;
	[SerializeField] private bool m_is_looping;
	[SerializeField, Tooltip("Seconds that must pass before the sound plays again")] private float m_delay_between_plays;
	[SerializeField] private bool m_pause_with_world;
	[SerializeField, Tooltip("Random pitch offset, up to this much either way")] private float m_pitch_adjustment_max;
	[SerializeField] private TransitionMusicData m_transition_music_data;
	#endregion

	#region Properties
	/// <summary>
	/// Whether a play requested now would sound: there is a clip, and the time between plays has passed since the
	/// last play started (LastPlayTime holds the start of the last requested play, its delay included).
	/// </summary>
	public bool CanPlay
	{
		get
		{
			if (AudioClip == null)
			{
				return false;
			}

			return m_delay_between_plays <= 0f || Time.time - LastPlayTime >= m_delay_between_plays;
		}
	}

	public Func<bool> Condition { get; set; }
	public float Delay { get { return m_delay; } }
	public bool IsLooping { get { return m_is_looping; } }
	public TransitionMusicData TransitionMusicData { get { return m_transition_music_data; } }

	public AudioClip AudioClip { get { return SoundItemBase.get_first_clip(m_audio_clips); } }
	public AudioClip AudioClipToPlay { get { return SoundItemBase.pick_clip(m_audio_clips); } }
	public float DelayBetweenPlays { get { return m_delay_between_plays; } }
	public float LastPlayTime { get; set; } = float.NegativeInfinity;
	public bool PauseWithWorld { get { return m_pause_with_world; } }
	public float PitchAdjustmentMax { get { return m_pitch_adjustment_max; } }
	public float Volume { get { return m_volume; } }
	#endregion
}

using System;
using UnityEngine;

/// <summary>
/// A music track set up in the inspector (a component on a prefab that screens reference) and played with
/// SoundManager.play_music(data): the clip, its volume, delay, fade-in and looping, the throttle between plays and
/// the change it makes to the music already playing (TransitionMusicData). Condition, when set, must hold when the
/// music starts.
/// </summary>
public class PlayMusicData : MonoBehaviour, ISoundItem
{
	#region Inspector
	[SerializeField] private AudioClip m_audio_clip;
	[SerializeField, Range(0, 1)] private float m_volume = 1f;
	[SerializeField, Tooltip("Seconds before the music starts")] private float m_delay;
	[SerializeField] private bool m_fade_in;
	[SerializeField] private bool m_is_looping = true;
	[SerializeField, Tooltip("Seconds that must pass before the music is started again")] private float m_delay_between_plays;
	[SerializeField] private bool m_pause_with_world;
	[SerializeField] private float m_pitch_adjustment_max;
	[SerializeField] private TransitionMusicData m_transition_music_data;
	#endregion

	#region Properties
	/// <summary>
	/// Whether a play requested now would start the music: there is a clip, and the time between plays has passed
	/// since the last play started (LastPlayTime holds the start of the last requested play, its delay included).
	/// </summary>
	public bool CanPlay
	{
		get
		{
			if (m_audio_clip == null)
			{
				return false;
			}

			return m_delay_between_plays <= 0f || Time.time - LastPlayTime >= m_delay_between_plays;
		}
	}

	public Func<bool> Condition { get; set; }
	public float Delay { get { return m_delay; } }
	public bool FadeIn { get { return m_fade_in; } }
	public bool IsLooping { get { return m_is_looping; } }
	public TransitionMusicData TransitionMusicData { get { return m_transition_music_data; } }

	public AudioClip AudioClip { get { return m_audio_clip; } }
	public AudioClip AudioClipToPlay { get { return m_audio_clip; } }
	public float DelayBetweenPlays { get { return m_delay_between_plays; } }
	public float LastPlayTime { get; set; } = float.NegativeInfinity;
	public bool PauseWithWorld { get { return m_pause_with_world; } }
	public float PitchAdjustmentMax { get { return m_pitch_adjustment_max; } }
	public float Volume { get { return m_volume; } }
	#endregion
}

using UnityEngine;

/// <summary>
/// A sound the SoundManager plays by its SoundType: one of these components per sound under the SoundManager
/// (found with GetComponentsInChildren). Each play picks one of the clip variations; AudioClip (the first clip)
/// identifies the sound among the playing audio sources.
/// </summary>
public class SoundItemBase : MonoBehaviour, ISoundItem
{
	#region Inspector
	[SerializeField] private SoundType m_sound_type = SoundType.Invalid;
	[SerializeField, Tooltip("Variations: each play picks one at random")] private AudioClip[] m_audio_clips;
	[SerializeField, Range(0, 1)] private float m_volume = 1f;
	[SerializeField, Tooltip("Seconds that must pass before the sound plays again")] private float m_delay_between_plays;
	[SerializeField] private bool m_pause_with_world;
	[SerializeField, Tooltip("Random pitch offset, up to this much either way")] private float m_pitch_adjustment_max;
	#endregion

	#region Properties
	public SoundType SoundType { get { return m_sound_type; } }
	public AudioClip AudioClip { get { return get_first_clip(m_audio_clips); } }
	public AudioClip AudioClipToPlay { get { return pick_clip(m_audio_clips); } }
	public float DelayBetweenPlays { get { return m_delay_between_plays; } }
	public float LastPlayTime { get; set; } = float.NegativeInfinity;
	public bool PauseWithWorld { get { return m_pause_with_world; } }
	public float PitchAdjustmentMax { get { return m_pitch_adjustment_max; } }
	public float Volume { get { return m_volume; } }
	#endregion

	#region Clip variations
	/// <summary>The first clip of the variations: the one that identifies the sound (also for PlaySoundData).</summary>
	public static AudioClip get_first_clip(AudioClip[] audio_clips)
	{
		if (audio_clips == null)
		{
			return null;
		}

		for (int i = 0; i < audio_clips.Length; ++i)
		{
			if (audio_clips[i] != null)
			{
				return audio_clips[i];
			}
		}

		return null;
	}

	/// <summary>A variation picked at random for a play (also for PlaySoundData).</summary>
	public static AudioClip pick_clip(AudioClip[] audio_clips)
	{
		if (audio_clips == null || audio_clips.Length == 0)
		{
			return null;
		}

		AudioClip clip = audio_clips[Random.Range(0, audio_clips.Length)];
		return clip != null ? clip : get_first_clip(audio_clips);
	}
	#endregion
}

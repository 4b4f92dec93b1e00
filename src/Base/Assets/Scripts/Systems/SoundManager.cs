/*
 * Plays one-shot and looping sound effects from two pools of AudioSource components, and drives
 * one music source through a small state machine of playing, fading, ducked, paused and stopped
 * states. Sounds are found by SoundType among the SoundItemBase children collected in Awake.
 * PlaySoundData and PlayMusicData bring their own clip, delay and condition, plus an optional
 * TransitionMusicData that ducks, lifts, pauses or stops the music before the new audio starts.
 * Each play request runs as a coroutine that waits out its delay, checks its condition again, then
 * takes a pool source. All music volume changes go through one transition coroutine, and a shared
 * id counter lets a newer transition cancel an older one.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

/// <summary>
/// Mute flags are stored both in the player settings manager, once it is set up, and in the local
/// save system; setup attaches the listeners for world pause, app pause, premium currency and
/// settings load.
/// </summary>
public class SoundManager : MonoBehaviourSingleton<SoundManager>
{
    private const string MUTE_MUSIC_SAVE_KEY = "SoundManager::MuteMusic";
    private const string MUTE_SFX_SAVE_KEY = "SoundManager::MuteSFX";
    /// <summary>
    /// Sets the starting capacity of the pools. A busy source is only taken over when a pool holds
    /// exactly this many; below that, a new AudioSource component is added instead.
    /// </summary>
    private const int MAX_NUM_AUDIO_SOURCE = 16;

    [SerializeField] private AudioSource m_music_source;
    [SerializeField] private AnimationCurve m_music_fade_in_curve;
    [SerializeField] private float m_music_fade_in_duration;
    [SerializeField] private AnimationCurve m_music_fade_out_curve;
    [SerializeField] private float m_music_fade_out_duration;
    /// <summary>
    /// Used directly as the target volume when ducking, not multiplied by the clip's own volume, so
    /// a ducked track sits at this absolute level.
    /// </summary>
    [SerializeField, Range(0, 1)] private float m_music_ducked_modifier;
    [SerializeField] private AnimationCurve m_music_ducking_curve;
    [SerializeField] private float m_music_ducking_duration;
    [SerializeField] private AnimationCurve m_music_lifting_curve;
    [SerializeField] private float m_music_lifting_duration;
    [SerializeField] private GameObject m_node_audio_sources_looping;
    [SerializeField] private GameObject m_node_audio_sources_standard;

    /// <summary>
    /// Each value is the sound item last given to that source, and null means the source has never
    /// been used; the keys are seeded in Awake and grow when a pool expands.
    /// </summary>
    private Dictionary<AudioSource, ISoundItem> m_audio_sources_looping = new Dictionary<AudioSource, ISoundItem>(MAX_NUM_AUDIO_SOURCE);
    private Dictionary<AudioSource, ISoundItem> m_audio_sources_standard = new Dictionary<AudioSource, ISoundItem>(MAX_NUM_AUDIO_SOURCE);
    /// <summary>
    /// Holds the playback positions of sources paused by world pause or app pause, and each entry
    /// is removed when that source resumes. The capacity of 33 (16 * 2 + 1) covers both pools plus
    /// the music source.
    /// </summary>
    private Dictionary<AudioSource, float> m_audio_source_pause_times = new Dictionary<AudioSource, float>(MAX_NUM_AUDIO_SOURCE * 2 + 1);
    private Dictionary<SoundType, SoundItemBase> m_sounds;
    private MusicState m_music_state;
    /// <summary>
    /// Each transition that runs increments this counter; a running transition quits on its next
    /// frame once the counter no longer matches its own id.
    /// </summary>
    private int m_music_transition_coroutine_id;

    #region Globals

    public bool MuteSFX
    {
        // Prefers the player settings manager once it is set up and otherwise falls back to the
        // local save; both default to false.
        get
        {
            if (Main.PlayerSettingsManager != null && Main.PlayerSettingsManager.IsSetup)
            {
                return Main.PlayerSettingsManager.get_bool(MUTE_SFX_SAVE_KEY, false);
            }

            return SaveSystem.get_bool(MUTE_SFX_SAVE_KEY, false);
        }
        // Always writes the local save, even when the settings manager is not ready, so the flag
        // is kept either way. It then mutes every pooled source and sets NGUI's sound volume to 0
        // or 1.
        set
        {
            if (Main.PlayerSettingsManager != null && Main.PlayerSettingsManager.IsSetup)
            {
                Main.PlayerSettingsManager.set_bool(MUTE_SFX_SAVE_KEY, value);
            }

            SaveSystem.set_bool(MUTE_SFX_SAVE_KEY, value);

            foreach (KeyValuePair<AudioSource, ISoundItem> iter in m_audio_sources_looping)
            {
                iter.Key.mute = value;
            }
            foreach (KeyValuePair<AudioSource, ISoundItem> iter in m_audio_sources_standard)
            {
                iter.Key.mute = value;
            }

            NGUITools.soundVolume = value ? 0 : 1;
        }
    }

    public bool MuteMusic
    {
        get
        {
            if (Main.PlayerSettingsManager != null && Main.PlayerSettingsManager.IsSetup)
            {
                return Main.PlayerSettingsManager.get_bool(MUTE_MUSIC_SAVE_KEY, false);
            }

            return SaveSystem.get_bool(MUTE_MUSIC_SAVE_KEY, false);
        }
        // Writes to the same two stores as MuteSFX, but only touches the single music source.
        set
        {
            if (Main.PlayerSettingsManager != null && Main.PlayerSettingsManager.IsSetup)
            {
                Main.PlayerSettingsManager.set_bool(MUTE_MUSIC_SAVE_KEY, value);
            }

            SaveSystem.set_bool(MUTE_MUSIC_SAVE_KEY, value);

            m_music_source.mute = value;
        }
    }

    public MusicState MusicState
    {
        get { return m_music_state; }
    }

    #endregion

    #region General

    public void setup()
    {
        add_listeners();

        // Copies the camera position once, at setup.
        transform.position = Main.Camera.transform.position;

        // Assigning each property to itself reads the stored flag and runs the setter, which
        // pushes it onto the sources.
        MuteMusic = MuteMusic;
        MuteSFX = MuteSFX;
    }

    /// <summary>
    /// Returns 0 for Invalid or unregistered types, and otherwise the length of the item's
    /// AudioClip.
    /// </summary>
    public float get_duration(SoundType sound)
    {
        SoundItemBase sound_item = get_sound(sound);
        if (sound_item == null)
        {
            return 0;
        }

        return sound_item.AudioClip.length;
    }

    public float get_default_volume(SoundType sound)
    {
        SoundItemBase sound_item = get_sound(sound);
        if (sound_item == null)
        {
            return 0;
        }

        return sound_item.Volume;
    }

    /// <summary>
    /// Returns the first source in the chosen pool whose current item has the same AudioClip,
    /// whether or not it is still playing; null if none has it.
    /// </summary>
    public AudioSource get_audio_source(PlaySoundData data, bool looping)
    {
        Dictionary<AudioSource, ISoundItem> audio_sources = looping ? m_audio_sources_looping : m_audio_sources_standard;
        foreach (KeyValuePair<AudioSource,ISoundItem> iter in audio_sources)
        {
            if (iter.Value != null && iter.Value.AudioClip == data.AudioClip)
            {
                return iter.Key;
            }
        }
        
        return null;
    }

    public AudioSource get_audio_source(SoundType sound_type, bool looping)
    {
        SoundItemBase sound_item = get_sound(sound_type);
        if (sound_item == null)
        {
            return null;
        }

        Dictionary<AudioSource, ISoundItem> audio_sources = looping ? m_audio_sources_looping : m_audio_sources_standard;
        foreach (KeyValuePair<AudioSource, ISoundItem> iter in audio_sources)
        {
            if (iter.Value != null && iter.Value.AudioClip == sound_item.AudioClip)
            {
                return iter.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// True only when the music source is playing and its clip is this data's AudioClipToPlay.
    /// </summary>
    public bool is_playing(PlayMusicData data)
    {
        if (data == null || data.AudioClipToPlay == null || m_music_source.clip == null)
        {
            return false;
        }

        return m_music_source.isPlaying && m_music_source.clip == data.AudioClipToPlay;
    }

    public void play_sound(PlaySoundData[] data, float pitch = 1)
    {
        for (int i = 0; i < data.Length; ++i)
        {
            play_sound(data[i], pitch);
        }
    }

    /// <summary>
    /// The music transition fires at once, even when the sound is delayed and its condition later
    /// fails. LastPlayTime is stamped with the expected start time after the coroutine's first
    /// synchronous checks have run.
    /// </summary>
    public void play_sound(PlaySoundData data, float pitch = 1)
    {
        if (data == null || !data.CanPlay)
        {
            return;
        }

        transition_music(data.TransitionMusicData);

        StartCoroutine(play_sound_coroutine(data, data.IsLooping, data.Delay, pitch, data.Condition));
        data.LastPlayTime = Time.time + data.Delay;
    }

    /// <summary>
    /// Passes no null check here; a missing type turns into a null item that the coroutine drops.
    /// </summary>
    public void play_sound(SoundType sound_type, float delay = 0, float pitch = 1, Func<bool> condition = null)
    {
        SoundItemBase sound = get_sound(sound_type);
        StartCoroutine(play_sound_coroutine(sound, false, delay, pitch, condition));
    }

    public void play_looping_sound(SoundType sound_type, bool unique=true, float delay = 0, float pitch = 1, Func<bool> condition = null)
    {
        SoundItemBase sound = get_sound(sound_type);
        if (sound == null)
        {
            return;
        }

        // With unique set, nothing happens if a looping source is already playing the same clip,
        // which keeps ambient loops from stacking.
        if (unique)
        {
            foreach (KeyValuePair<AudioSource, ISoundItem> iter in m_audio_sources_looping)
            {
                if (iter.Value != null && iter.Value.AudioClip == sound.AudioClip && iter.Key.isPlaying)
                {
                    return;
                }
            }
        }
        
        StartCoroutine(play_sound_coroutine(sound, true, delay, pitch, condition));
    }

    public void stop_sound(PlaySoundData data)
    {
        // Searches both pools, because the same data may have been played looping or one-shot.
        stop_sound(m_audio_sources_looping, data);
        stop_sound(m_audio_sources_standard, data);
    }

    public void stop_sound(SoundType sound_type)
    {
        stop_sound(m_audio_sources_looping, get_sound(sound_type));
        stop_sound(m_audio_sources_standard, get_sound(sound_type));
    }

    public void play_music(PlayMusicData data)
    {
        if (data == null || !data.CanPlay)
        {
            return;
        }

        // Asking for the same clip while it is already playing is ignored, so neither the
        // transition nor LastPlayTime is touched.
        if (is_playing(data))
        {
            return;
        }

        transition_music(data.TransitionMusicData);

        StartCoroutine(play_music_coroutine(data, data.IsLooping, data.FadeIn, data.Delay, data.Condition));
        data.LastPlayTime = Time.time + data.Delay;
    }

    public void play_music(SoundType sound_type, bool loop = true, bool fade_in = false, float delay = 0, Func<bool> condition = null)
    {
        SoundItemBase sound = get_sound(sound_type);
        StartCoroutine(play_music_coroutine(sound, loop, fade_in, delay, condition));
    }

    /// <summary>
    /// Returns the seconds until the music is silent. For example, a delay of 2 with fade_out and a
    /// fade-out duration of 1.5 returns 3.5. The delayed path re-enters this method with no delay
    /// once the wait is over.
    /// </summary>
    public float stop_music(bool fade_out = false, float delay = 0, Func<bool> condition = null)
    {
        if (delay > 0)
        {
            GameHelper.wait_to_call(this, () => { stop_music(fade_out); }, delay);
            
            return delay + (fade_out ? m_music_fade_out_duration : 0);
        }

        if (m_music_state == MusicState.Stopped)
        {
            return 0;
        }

        StartCoroutine(transition_music_coroutine(MusicState.FadingOut, MusicState.Stopped, 0, fade_out ? m_music_fade_out_duration : 0, m_music_fade_out_curve, condition));

        return fade_out ? m_music_fade_out_duration : 0;
    }

    /// <summary>
    /// Types other than these four leave the music untouched.
    /// </summary>
    public void transition_music(TransitionMusicData data)
    {
        if (data == null)
        {
            return;
        }

        if (data.TransitionMusicType == TransitionMusicType.Duck)
        {
            duck_music(data.Delay, data.Condition);
        }
        else if (data.TransitionMusicType == TransitionMusicType.Lift)
        {
            lift_music(data.Delay, data.Condition);
        }
        else if (data.TransitionMusicType == TransitionMusicType.Pause)
        {
            pause_music(data.Fade, data.Delay, data.Condition);
        }
        else if (data.TransitionMusicType == TransitionMusicType.Stop)
        {
            stop_music(data.Fade, data.Delay, data.Condition);
        }
    }

    public void pause_music(bool fade_out = false, float delay = 0, Func<bool> condition = null)
    {
        if (delay > 0)
        {
            GameHelper.wait_to_call(this, () => { pause_music(fade_out); }, delay);
            return;
        }

        // Pausing music that is already stopped or paused does nothing.
        if (m_music_state == MusicState.Stopped || m_music_state == MusicState.Paused)
        {
            return;
        }

        StartCoroutine(transition_music_coroutine(MusicState.FadingOut, MusicState.Paused, 0, fade_out ? m_music_fade_out_duration : 0, m_music_fade_out_curve, condition));
    }

    public void duck_music(float delay = 0, Func<bool> condition = null)
    {
        if (delay > 0)
        {
            GameHelper.wait_to_call(this, () => { duck_music(); }, delay);
            return;
        }

        // Ducking only starts from a state not listed here, so repeated duck requests do not
        // restart the fade.
        switch (m_music_state)
        {
            case MusicState.Stopped:
            case MusicState.Paused:
            case MusicState.FadingOut:
            case MusicState.Ducking:
            case MusicState.Ducked: return;
        }

        StartCoroutine(transition_music_coroutine(MusicState.Ducking, MusicState.Ducked, m_music_ducked_modifier, m_music_ducking_duration, m_music_ducking_curve, condition));
    }

    public void lift_music(float delay = 0, Func<bool> condition = null)
    {
        if (delay > 0)
        {
            GameHelper.wait_to_call(this, () => { lift_music(); }, delay);
            return;
        }

        // Lifting proceeds from Ducked, Ducking, FadingOut or any other state not listed, and
        // brings the volume back to 1 with the lifting curve.
        switch (m_music_state)
        {
            case MusicState.Stopped:
            case MusicState.Playing:
            case MusicState.Paused:
            case MusicState.FadingIn:
            case MusicState.Lifting: return;
        }

        StartCoroutine(transition_music_coroutine(MusicState.Lifting, MusicState.Playing, 1, m_music_lifting_duration, m_music_lifting_curve, condition));
    }

    /// <summary>
    /// Re-applies both stored mute flags to the sources, as setup does.
    /// </summary>
    public void load()
    {
        MuteMusic = MuteMusic;
        MuteSFX = MuteSFX;
    }

    #endregion

    #region Coroutines

    private IEnumerator transition_music_coroutine(MusicState state_start, MusicState state_end, float volume_end, float duration, AnimationCurve transition_curve, Func<bool> condition)
    {
        // The condition is checked only once, before the transition claims an id.
        if (condition != null && !condition())
        {
            yield break;
        }

        // Claiming an id before the first yield means any transition started later, including an
        // instant one, makes this one stop on its next frame.
        int coroutine_id = ++m_music_transition_coroutine_id;

        float time_start = Time.time;
        float time_normilized = 0f;

        float volume_start = m_music_source.volume;

        // The instant path is used when the target state is already reached or there is no
        // duration: it sets the volume and state at once and stops or pauses the source.
        if (m_music_state == state_end || duration <= 0)
        {
            m_music_source.volume = volume_end;
            m_music_state = state_end;
            if (state_end == MusicState.Stopped)
            {
                m_music_source.Stop();
            }
            else if (state_end == MusicState.Paused)
            {
                m_music_source.Pause();
            }
            yield break;
        }

        m_music_state = state_start;
        // The loop also ends if other code changes the state, but the id check after the yield
        // runs first.
        while (m_music_state == state_start)
        {
            yield return null;

            if (coroutine_id != m_music_transition_coroutine_id)
            {
                yield break;
            }
            
            // Mathf.Max keeps progress from going backwards. For example, with a duration of 2 and
            // 1 second elapsed the progress is 0.5, and the curve value at 0.5 sets how far the
            // volume has moved from start to end.
            time_normilized = Mathf.Max(time_normilized, (Time.time - time_start) / duration);

            m_music_source.volume = Mathf.Lerp(volume_start, volume_end, transition_curve.Evaluate(time_normilized));

            if (time_normilized >= 1)
            {
                m_music_state = state_end;
            }
        }

        // Snaps to the exact target in case the curve does not end at 1.
        m_music_source.volume = volume_end;

        if (m_music_state == MusicState.Stopped)
        {
            m_music_source.Stop();
        }
        else if (m_music_state == MusicState.Paused)
        {
            m_music_source.Pause();
        }
    }

    private IEnumerator play_music_coroutine(ISoundItem sound_item, bool loop, bool fade_in, float delay, Func<bool> condition = null)
    {
        if (sound_item == null)
        {
            yield break;
        }

        // AudioClipToPlay is the clip actually loaded into the source, while AudioClip is the one
        // compared below.
        AudioClip clip = sound_item.AudioClipToPlay;
        if (clip == null)
        {
            yield break;
        }

        if (m_music_source.isPlaying && m_music_source.clip == sound_item.AudioClip)
        {
            yield break;
        }

        if (condition != null && !condition())
        {
            yield break;
        }

        if (delay > 0f)
        {
            // The condition is checked again after the wait, because game state may have changed
            // during it.
            yield return new WaitForSeconds(delay);

            if (condition != null && !condition())
            {
                yield break;
            }
        }

        m_music_source.loop = loop;
        m_music_source.clip = clip;

        if (fade_in && m_music_state == MusicState.Stopped || m_music_state == MusicState.Paused)
        {
            m_music_source.volume = 0;
        }

        // A source that is already playing is not rewound to the start.
        if (!m_music_source.isPlaying)
        {
            m_music_source.time = 0;
            m_music_source.Play();
        }

        // Without fade_in the duration is 0, so the transition takes its instant path: the volume
        // jumps to the item's volume and the state becomes Playing.
        StartCoroutine(transition_music_coroutine(MusicState.FadingIn, MusicState.Playing, sound_item.Volume, fade_in ? m_music_fade_in_duration : 0, m_music_fade_in_curve, condition));
    }

    private IEnumerator play_sound_coroutine(ISoundItem sound_item, bool looping, float delay, float pitch, Func<bool> condition)
    {
        if (sound_item == null)
        {
            yield break;
        }

        AudioClip clip = sound_item.AudioClipToPlay;
        if (clip == null)
        {
            yield break;
        }

        if (condition != null && !condition())
        {
            yield break;
        }

        // This enforces a cooldown. For example, with DelayBetweenPlays 0.5, a sound last played
        // at 10.0 and requested again at 10.3 is dropped, because 0.3 < 0.5.
        if (sound_item.DelayBetweenPlays > 0 && Time.time - sound_item.LastPlayTime < sound_item.DelayBetweenPlays)
        {
            yield break;
        }

        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);

            if (condition != null && !condition())
            {
                yield break;
            }
        }

        // Checked after the delay, so a sound whose wait ends during a world pause is dropped
        // rather than queued.
        if (sound_item.PauseWithWorld && Main.IsWorldPaused)
        {
            yield break;
        }

        Dictionary<AudioSource, ISoundItem> sources = looping ? m_audio_sources_looping : m_audio_sources_standard;
        AudioSource available_source = get_next_available_audio_source(sources);
        // Recording the item against the source is what later lets stop_sound, get_audio_source
        // and the world-pause toggle find this source.
        sources[available_source] = sound_item;

        // The random offset is spread around the requested pitch. For example, a pitch of 1 with
        // PitchAdjustmentMax 0.1 gives a value from 0.9 to 1.1.
        float pitch_adjustment = UnityEngine.Random.Range(-sound_item.PitchAdjustmentMax, sound_item.PitchAdjustmentMax);

        available_source.loop = looping;
        available_source.clip = clip;
        available_source.volume = sound_item.Volume;
        available_source.pitch = pitch + pitch_adjustment;

        // Stamped again at the real start, which is what the cooldown check on the next request
        // compares against.
        sound_item.LastPlayTime = Time.time;

        available_source.time = 0;
        available_source.Play();
    }

    #endregion

    private AudioSource get_next_available_audio_source(Dictionary<AudioSource, ISoundItem> sources)
    {
        AudioSource longest_audio_source = null;
        float longest_audio_source_length = float.MaxValue;
        foreach (KeyValuePair<AudioSource, ISoundItem> iter in sources)
        {
            // A source with no item, no clip, or that is not playing counts as free, and the first
            // one found is taken at once.
            if (iter.Value == null || iter.Key.clip == null || !iter.Key.isPlaying)
            {
                longest_audio_source = iter.Key;
                break;
            }

            // A busy source is only taken over when the pool is exactly full, chosen by comparing
            // clip lengths as the loop goes.
            if (sources.Count == MAX_NUM_AUDIO_SOURCE)
            {
                if (longest_audio_source == null || longest_audio_source.clip.length < longest_audio_source_length)
                {
                    longest_audio_source = iter.Key;
                    longest_audio_source_length = longest_audio_source.clip.length;
                }
            }
        }

        // If no source is free and the pool is not full, a new component is added to the
        // GameObject of the first pooled source; this needs the pool to be non-empty.
        if (longest_audio_source == null)
        {
            longest_audio_source = sources.Keys.First().gameObject.AddComponent<AudioSource>();
            sources[longest_audio_source] = null;
        }

        // The source is stopped before reuse, and the current SFX mute flag is applied so sources
        // added later respect it.
        longest_audio_source.Stop();
        longest_audio_source.mute = MuteSFX;
        longest_audio_source.playOnAwake = false;

        return longest_audio_source;
    }

    /// <summary>
    /// Invalid is never stored in the map, so it is rejected before the lookup; any missing type
    /// gives null.
    /// </summary>
    private SoundItemBase get_sound(SoundType sound)
    {
        if (sound == SoundType.Invalid)
        {
            return null;
        }

        SoundItemBase sound_item = null;
        if (!m_sounds.TryGetValue(sound, out sound_item))
        {
            return null;
        }

        return sound_item;
    }

    private void stop_sound(Dictionary<AudioSource, ISoundItem> sources, ISoundItem sound_item)
    {
        if (sound_item == null)
        {
            return;
        }

        foreach (KeyValuePair<AudioSource, ISoundItem> iter in sources)
        {
            if (iter.Value != null && iter.Value.AudioClip == sound_item.AudioClip)
            {
                iter.Key.Stop();
                // Clearing the clip makes the source count as free in
                // get_next_available_audio_source.
                iter.Key.clip = null;
            }
        }
    }

    private void toggle_audio_source(AudioSource source, bool pause)
    {
        if (pause)
        {
            // A position is saved only for a source that is actually playing, so the resume branch
            // below leaves alone any source that was not paused here.
            if (source.isPlaying)
            {
                m_audio_source_pause_times[source] = source.time;
                source.Pause();
            }
        }
        else
        {
            float pause_time = 0;
            if (m_audio_source_pause_times.TryGetValue(source, out pause_time))
            {
                // The saved time is set after Play so that playback continues from where it
                // stopped, not from the start.
                source.Play();
                source.time = pause_time;
                m_audio_source_pause_times.Remove(source);
            }
        }
    }

    private void toggle_sounds_that_pause_with_world(Dictionary<AudioSource,ISoundItem> sources, bool pause)
    {
        foreach (KeyValuePair<AudioSource, ISoundItem> iter in sources)
        {
            // Slots that are empty or whose item ignores world pause are skipped.
            if (iter.Value == null || !iter.Value.PauseWithWorld) continue;

            toggle_audio_source(iter.Key, pause);
        }
    }

    private void add_listeners()
    {
        Main.on_world_pause_event += on_world_pause_listener;
        Main.on_world_unpause_event += on_world_unpause_listener;
        PlayerResource.on_currency_premium_changed_event += on_currency_premium_changed_listener;
        SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;

        // The settings-load listener is attached only if the manager exists when setup runs.
        if (Main.PlayerSettingsManager != null)
        {
            Main.PlayerSettingsManager.on_loaded_event += on_player_settings_manager_loaded_listener;
        }
    }

    /// <summary>
    /// Copies both mute flags from the local save into the player settings manager.
    /// </summary>
    private static void patch()
    {
        Main.PlayerSettingsManager.copy_from_local_save(MUTE_MUSIC_SAVE_KEY, false);
        Main.PlayerSettingsManager.copy_from_local_save(MUTE_SFX_SAVE_KEY, false);
    }

    /// <summary>
    /// After a successful settings load, the local flags are copied over and then applied to the
    /// sources again.
    /// </summary>
    private void on_player_settings_manager_loaded_listener(IServerDataManager server_data_manager, bool success)
    {
        if (success)
        {
            patch();

            MuteMusic = MuteMusic;
            MuteSFX = MuteSFX;
        }
    }

    private void on_world_pause_listener()
    {
        toggle_sounds_that_pause_with_world(m_audio_sources_looping, true);
        toggle_sounds_that_pause_with_world(m_audio_sources_standard, true);
    }

    private void on_world_unpause_listener()
    {
        toggle_sounds_that_pause_with_world(m_audio_sources_looping, false);
        toggle_sounds_that_pause_with_world(m_audio_sources_standard, false);
    }

    /// <summary>
    /// Only the music source is paused here; pooled effects are not touched on app pause.
    /// </summary>
    private void on_application_pause_listener(bool should_start_new_session)
    {
        toggle_audio_source(m_music_source, true);
    }

    private void on_application_resume_listener(bool should_start_new_session)
    {
        // Music that was stopped stays silent on resume, even if a pause position was saved.
        if (m_music_state != MusicState.Stopped)
        {
            toggle_audio_source(m_music_source, false);
        }
    }

    /// <summary>
    /// Any negative change plays the spend sound; a gain plays the purchase sound only when it
    /// comes from IAP; debug menu changes play nothing.
    /// </summary>
    private void on_currency_premium_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        if (source == PlayerResourceSource.DebugMenu)
        {
            return;
        }

        if (delta < 0)
        {
            play_sound(SoundType.CurrencyPremiumSpend);
        }
        else if (source == PlayerResourceSource.IAP)
        {
            play_sound(SoundType.CurrencyPremiumPurchase);
        }
    }

    #region Lifetime Events
    
    void Awake()
    {
        MonoBehaviourSingleton<SoundManager>.Instance = this;

        // Every SoundItemBase in the hierarchy is collected, and if several share a SoundType the
        // last one found overwrites the earlier ones in the map.
        SoundItemBase[] items = gameObject.GetComponentsInChildren<SoundItemBase>();

        m_sounds = new Dictionary<SoundType, SoundItemBase>(items.Length, new EnumEqualityComparer<SoundType>());
        foreach (SoundItemBase item in items)
        {
            if (item.SoundType != SoundType.Invalid)
            {
                m_sounds[item.SoundType] = item;
            }
        }

        // The pools are seeded with the components already on each node, each marked free with a
        // null item.
        AudioSource[] sources = m_node_audio_sources_looping.GetComponents<AudioSource>();
        Array.ForEach(sources, x => { m_audio_sources_looping.Add(x, null); });

        sources = m_node_audio_sources_standard.GetComponents<AudioSource>();
        Array.ForEach(sources, x => { m_audio_sources_standard.Add(x, null); });
    }

    #endregion
}

/// <summary>
/// Set in the inspector to choose how music reacts when a sound or track starts: Fade only matters
/// for Stop and Pause, and Condition is not serialized by Unity, so it must be assigned from code.
/// </summary>
[Serializable]
public class TransitionMusicData
{
    [SerializeField] private TransitionMusicType m_transition_music_type;
    [SerializeField, Tooltip("Only for Stop & Pause")] private bool m_fade;
    [SerializeField] private float m_delay;

    public Func<bool> Condition { get; set; }
    public TransitionMusicType TransitionMusicType { get { return m_transition_music_type; } }
    public bool Fade { get { return m_fade; } }
    public float Delay { get { return m_delay; } }
}

/*
 * Plays the configured sounds and music through the SoundManager when the selected trigger
 * happens. It can also be called directly through play().
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    private enum Trigger
    {
        OnEnable,
        OnDisable,
        OnClick
    }

    [SerializeField] private PlaySoundData[] m_play_sound_data;
    [SerializeField] private PlayMusicData m_play_music_data;
    [SerializeField] private Trigger m_trigger;

    public void play()
    {
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data);
        MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_data);
    }

    private void OnEnable()
    {
        if (m_trigger == Trigger.OnEnable)
            play();
    }

    private void OnDisable()
    {
        if (m_trigger == Trigger.OnDisable)
            play();
    }

    /// <summary>
    /// OnClick is received as a UI message, and it plays only when the trigger is set to OnClick.
    /// </summary>
    private void OnClick()
    {
        if (m_trigger == Trigger.OnClick)
            play();
    }
}

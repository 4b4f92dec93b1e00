using UnityEngine;

//! An image that a player can send to another player.
/*!
    \sa EmoteManager
    \sa EmoteText
    \sa \ref emote_index "Emote Index"
*/
[System.Serializable]
public class EmoteImage : EmoteBase
{
    /// <summary>
    /// Must match the "i_" literal that EmoteManager.get_emote routes on. If either changes alone,
    /// image emotes can no longer be found.
    /// </summary>
    public const string ID_PREFIX = "i_";

    [SerializeField]
    private ResourceID m_resource_id;

    [SerializeField]
    private PlaySoundData[] m_play_sound_data;

    public override string IdPrefix { get { return ID_PREFIX; } }
    public override PlaySoundData[] PlaySoundData { get { return m_play_sound_data; } }
    public ResourceID ResourceID { get { return m_resource_id; } }
}

using System.Diagnostics;

//! An emote that a player can use to communicate with another player.
/*! EmoteBase is the common interface through which the game interacts with emotes.
    \sa EmoteManager
    \sa \ref emote_index "Emote Index"
*/
public abstract class EmoteBase
{
    //! The unique string used to identify the emote.
    [UnityEngine.SerializeField]
    protected string m_id;

    //! String used at the beginning of the emote's ID.
    public abstract string IdPrefix { get; }

    public abstract PlaySoundData[] PlaySoundData { get; }

    //! The unique string used to identify the emote.
    public string ID { get { return m_id; } }

    /// <summary>
    /// Editor-only. The prefix is added only when it is absent, so repeated runs are harmless. An
    /// empty ID becomes just the prefix.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void editor_validate()
    {
        if (!m_id.StartsWith(IdPrefix))
            m_id = IdPrefix + m_id;
    }
}

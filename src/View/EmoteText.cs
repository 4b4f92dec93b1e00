//! Serializable text emote.
[System.Serializable]
public class EmoteText : EmoteBase
{
    /// <summary>
    /// EmoteManager.get_emote sends IDs with this prefix to the text list.
    /// </summary>
    public const string ID_PREFIX = "t_";

    [UnityEngine.SerializeField]
    private string m_localization_key;

    public override string IdPrefix { get { return ID_PREFIX; } }
    /// <summary>
    /// Every text emote shares the manager's one sound list.
    /// </summary>
    public override PlaySoundData[] PlaySoundData { get { return MonoBehaviourSingleton<EmoteManager>.Instance.TextSoundData; } }
    /// <summary>
    /// Looked up again on each access.
    /// </summary>
    public string Text { get { return Localization.Get(m_localization_key); } }
}

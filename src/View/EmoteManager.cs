using System.Collections.Generic;
using System.Diagnostics;
//! All possible emotes a player may send to another player.
/*!
    \sa EmoteBase
    \sa \ref emote_index "Emote Index"
*/
public class EmoteManager : MonoBehaviourSingleton<EmoteManager>
{
    [UnityEngine.SerializeField]
    private EmoteImage m_emote_think;
    [UnityEngine.SerializeField]
    private List<EmoteImage> m_emotes_image;
    [UnityEngine.SerializeField]
    private List<EmoteText> m_emotes_text;
    [UnityEngine.SerializeField]
    private PlaySoundData[] m_text_sound_data;

    public EmoteImage EmoteThink { get { return m_emote_think; } }
    public List<EmoteImage> EmotesImage { get { return m_emotes_image; } }
    public List<EmoteText> EmotesText { get { return m_emotes_text; } }
    public PlaySoundData[] TextSoundData { get { return m_text_sound_data; } }

    //! Returns an \ref EmoteBase by name if that emote was previously registered, otherwise null.
    /*!
    	@param id an ID string for a registered emote.
    */
    public EmoteBase get_emote(string id)
    {
        // Uninitialized emote
        if (string.IsNullOrEmpty(id))
            return null;

        // Routing uses literals that duplicate EmoteImage.ID_PREFIX and EmoteText.ID_PREFIX. Find
        // returns the first match, so a duplicate ID hides later entries. m_emote_think is found
        // only if it also appears in m_emotes_image.
        if (id.StartsWith("i_"))
            return m_emotes_image.Find((x) => x.ID == id);

        if (id.StartsWith("t_"))
            return m_emotes_text.Find((x) => x.ID == id);

        // Should not get here
        return null;
    }

    [Conditional("UNITY_EDITOR")]
    public void editor_validate()
    {
        for (int i = 0; i < m_emotes_image.Count; ++i)
        {
        }

        for (int i = 0; i < m_emotes_text.Count; ++i)
        {
        }
    }

    /// <summary>
    /// Sets the singleton, so anything reading EmoteManager.Instance before Awake runs will not see
    /// this object.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }
}

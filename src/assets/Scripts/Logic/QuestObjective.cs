/*
 * Holds one quest objective parsed from server data: current and target counts, a finished flag,
 * and an objective type looked up from its string name. After each parse it rebuilds a localized
 * display name from the type and the target. It also remembers the first progress value it saw, so
 * progress can be animated from that point.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class QuestObjective
{
    private const string KEY_CURRENT = "current";
    private const string KEY_FINISHED = "finished";
    private const string KEY_TARGET = "target";
    private const string KEY_TYPE = "type";

    /// <summary>
    /// Reverse of EnumCache.OBJECTIVE_TYPE, mapping the server's type string back to the enum.
    /// </summary>
    private static readonly Dictionary<string, ObjectiveType> OBJECTIVE_TYPES = DictHelper.transpose(EnumCache.OBJECTIVE_TYPE);
    
    private int m_current;
    private string m_display_name;
    private bool m_is_finished;
    private ObjectiveType m_objective_type;
    private int m_target;
    
    public QuestObjective()
    {
        // -1 means no progress has been seen yet; apply_data replaces it on the first parse.
        ProgressLastSeen = -1;
    }

    public string EnglishName { get; private set; }
    public int ProgressLastSeen { get; set; }//Used for animating to current progress

    #region Getters/Setters
    public int Current { get { return m_current; } }
    public string DisplayName { get { return m_display_name; } }
    public bool IsFinished { get { return m_is_finished; } }
    public ObjectiveType ObjectiveType { get { return m_objective_type; } }
    public int Target { get { return m_target; } }
    /// <summary>
    /// Looked up through ChestManager on every read, not cached.
    /// </summary>
    public string Sprite { get { return MonoBehaviourSingleton<ChestManager>.Instance.get_quest_sprite(m_objective_type); } }
    #endregion
    
    public void localize_strings()
    {
        m_display_name = get_display_name(null);
    }

    #region Parsing
    public bool apply_data(IDictionary data)
    {
        // Null input, such as a list entry that is not a dictionary, fails without touching any
        // field.
        if (data == null)
        {
            return false;
        }

        // Using &= keeps reading after a failure, so all four fields are attempted and the result
        // is false if any one failed.
        bool success = true;

        //Required
        success &= DictHelper.try_get_int(data, KEY_CURRENT, out m_current, true);
        success &= DictHelper.try_get_bool(data, KEY_FINISHED, out m_is_finished, true);
        success &= DictHelper.try_get_int(data, KEY_TARGET, out m_target, true);
        success &= DictHelper.try_get_enum(data, KEY_TYPE, OBJECTIVE_TYPES, out m_objective_type, true);

        // Seeded only once, so later parses leave the old value for the animation to start from.
        if (ProgressLastSeen < 0)
        {
            ProgressLastSeen = m_current;
        }

        // The name depends on type and target, so it is rebuilt even when the parse failed.
        localize_strings();

        return success;
    }
    #endregion

    private string get_display_name(string language = null)
    {
        switch(m_objective_type)
        {
            // Each text takes the target as its format argument, so a target of 5 fills the kills
            // template with 5.
            case ObjectiveType.UnitKills: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_UNIT_KILLS", m_target);
            case ObjectiveType.TowerDamage: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_TOWER_DAMAGE", m_target);
            case ObjectiveType.BattlesWon: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_BATTLES_WON", m_target);
            case ObjectiveType.UnitDamage: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_UNIT_DAMAGE", m_target);
            case ObjectiveType.UnitSpawns: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_UNIT_SPAWNS", m_target);
            case ObjectiveType.ManaSpent: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_MANA_SPENT", m_target);
            case ObjectiveType.BattlesCompleted: return Localization.FormatLanguage(language, "DESCRIPTION_QUEST_NAME_BATTLES_COMPLETED", m_target);
            // Unlisted types, including Invalid, fall back to a generic name that ignores the
            // language argument.
            default: return Localization.Get("PHRASE_INVALID_NAME");
        }
    }

    [Conditional(DMacros.DEBUG), Conditional(DMacros.UNITY_EDITOR)]
    private void set_english_name()
    {
        // Calls to this are removed outside debug and editor builds, so EnglishName is only set
        // there.
        EnglishName = get_display_name("English");
    }
}

/*
 * Models a chest whose contents unlock through quest objectives. apply_data first runs the base
 * chest parse, then reads the required objectives list into reused QuestObjective instances and
 * records whether all of them are finished. Debug-only methods ask the server to complete, advance
 * or retype the quest. Their callbacks feed the returned quest or chest dictionary back through
 * apply_data, so server replies and normal parsing share one path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// Chest type which gets increments through quest objective progression.
/// </summary>
public class ChestQuest : ChestBase
{
    public const string KEY_OBJECITVE_TYPE = "objective_type";
    private const string KEY_OBJECTIVES = "objectives";
    private const string KEY_PROGRESS = "progress";
    private const string KEY_QUEST = "quest";

    public List<QuestObjective> Objectives { get; private set; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool m_is_ready_to_open;
    public bool IsReadyToOpen
    {
        get { return true; }//Disabled check to agree with the server, there are sometimes multiple objectives to complete
        private set { m_is_ready_to_open = value; }
    }

    public override bool IsLocked
    {
        get { return false; }//Quest chests cannot be locked like ranked ones.
    }

    public bool IsInProgress
    {
        // IsLocked is fixed at false and IsReadyToOpen at true, so this is always false in the
        // shown code.
        get { return (!IsLocked && !IsReadyToOpen); }
    }

    #region Parsing
    public override bool apply_data(IDictionary data)
    {
        // Base chest fields are parsed first; a failure there returns before any objective is
        // touched.
        if (!base.apply_data(data))
        {
            return false;
        }

        IList raw_objectives;
        if (!DictHelper.try_get_object(data, KEY_OBJECTIVES, out raw_objectives, true))//Required field
        {
            return false;
        }

        // The list is created only once, sized to the first payload, and later calls keep filling
        // the same list instance.
        if (Objectives == null)
        {
            Objectives = new List<QuestObjective>(raw_objectives.Count);
        }

        //Parse
        for (int i = 0; i < raw_objectives.Count; ++i)
        {
            QuestObjective quest = null;
            // Index i reuses the existing objective, which keeps its ProgressLastSeen for progress
            // animation; only extra entries are newly added. For example, 2 cached objectives and
            // 3 incoming reuse two and append one.
            if (Objectives.is_index_valid(i))//Re-use objects without realloc
            {
                quest = Objectives[i];
            }
            else
            {
                quest = new QuestObjective();
                Objectives.Add(quest);
            }

            if (!quest.apply_data(raw_objectives[i] as IDictionary))
            {
                // A malformed or non-dictionary entry empties the whole list, so callers never see
                // a partly parsed set.
                Objectives.Clear();
                return false;
            }
        }

        // True only if every objective reports finished; All also returns true for an empty list.
        IsReadyToOpen = Objectives.All(x => x.IsFinished);
        return true;
    }
    #endregion

    #region Debug
    [Conditional(DMacros.DEBUG), Conditional(DMacros.UNITY_EDITOR)]
    public void debug_complete()
    {
        // The reply is handled by on_debug_complete_result, which re-parses the quest.
        RESTfulServerCallManager.send(RESTfulActionType.DebugQuestsComplete, on_debug_complete_result);
    }

    [Conditional(DMacros.DEBUG), Conditional(DMacros.UNITY_EDITOR)]
    public void debug_add_progress(int progress)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters[KEY_PROGRESS] = progress;

        // Uses the same action as debug_complete, told apart only by the progress parameter.
        RESTfulServerCallManager.send(RESTfulActionType.DebugQuestsComplete, parameters, on_debug_complete_result);
    }

    [Conditional(DMacros.DEBUG), Conditional(DMacros.UNITY_EDITOR)]
    public void debug_set_quest_type(ObjectiveType objective_type)
    {
        // Invalid is never sent to the server, so the request is skipped.
        if (objective_type == ObjectiveType.Invalid)
        {
            return;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters[KEY_CHEST_ID] = ChestID;
        parameters[KEY_OBJECITVE_TYPE] = EnumCache.OBJECTIVE_TYPE[objective_type];

        RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetQuestType, parameters, on_debug_set_quest_type_result);
    }
    #endregion

    /// <summary>
    /// Relies on apply_data having created Objectives before this is called.
    /// </summary>
    public override void localize_strings()
    {
        for (int i = 0; i < Objectives.Count; ++i)
        {
            Objectives[i].localize_strings();
        }
    }

    private void on_debug_complete_result(object obj)
    {
        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(server_call))
        {
            return;
        }

        IDictionary response_data;
        // The updated quest comes under the quest key; the result of apply_data is not checked.
        if (!DictHelper.try_get_object(server_call.ResponseData, KEY_QUEST, out response_data, true))
        {
            return;
        }

        apply_data(response_data);
    }

    private void on_debug_set_quest_type_result(object obj)
    {
        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(server_call))
        {
            return;
        }

        IDictionary response_data;
        // Unlike the completion reply, this one nests the data under the chest key.
        if (!DictHelper.try_get_object(server_call.ResponseData, KEY_CHEST, out response_data, true))
        {
            return;
        }

        apply_data(response_data);
    }
}

/*
 * Base for tutorial overlays, built on UIBase, that walk through steps, lock parts of the UI and
 * restore them on dismissal. On show it can block HUD, toaster, popup and screen input, hide the
 * bottom HUD and duck music, and it enables a faded background. It can also show an interaction
 * object after a delay. On dismiss it undoes each of these, closes the character and the current
 * step, raises the dismiss event, and then deactivates or destroys itself. show_step loads one
 * step at a time by resource path and keeps it as CurrentStep until that step's static dismiss
 * event clears it.
 */
using System;
using UnityEngine;

public abstract class TutorialBase : UIBase
{
    #region Static Fields, Instances, Enums, and Other Public Statics

    /// <summary>
    /// Joined with a step name, e.g. "Step01" gives "UI/Tutorials/Steps/Step01".
    /// </summary>
    private const string TUTORIAL_STEP_PATH = "UI/Tutorials/Steps/";
    
    public static event Action<TutorialBase> on_tutorial_show_event;
    public static event Action<TutorialBase, bool> on_tutorial_complete_event;
    public static event Action<TutorialBase> on_tutorial_dismiss_event;

    #endregion

    #region Instance Fields and Properties

    public FadedBackgroundType FadedBackgroundType { get { return m_faded_background_type; } }
    public TutorialStepBase CurrentStep { get; private set; }
    /// <summary>
    /// When false, disable_ui and enable_ui leave the top popup's input alone.
    /// </summary>
    protected virtual bool DisablePopups { get { return true; } }
    
    [SerializeField] protected Transform m_anchor_steps = null;
    [SerializeField] protected bool m_disable_ui = false;
    [SerializeField] protected bool m_dismisses_on_hardware = false;
    [SerializeField] protected bool m_duck_music = false;
    [SerializeField] protected bool m_hide_hud_bottom = false;
    [SerializeField] protected GameObject m_interaction = null;
    [SerializeField] protected float m_interaction_delay = 0f;
    [SerializeField] protected FadedBackgroundType m_faded_background_type = FadedBackgroundType._2D; 
    #endregion
    
    #region Virtual and Abstract

    public override bool navigate_backwards()
    {
        // A current step that disallows hardware dismissal blocks back navigation outright;
        // otherwise m_dismisses_on_hardware and the base check must both pass.
        if (CurrentStep != null && !CurrentStep.DismissesOnHardware)
        {
            return false;
        }
        
        return m_dismisses_on_hardware && base.navigate_backwards();
    }

    public void complete()
    {
        if (on_tutorial_complete_event != null)
        {
            // Listeners get the completion flag from TutorialManager before any dismiss teardown
            // runs.
            on_tutorial_complete_event(this, MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(this));
        }
        
        dismiss();
    }

    public void show_character(TutorialCharacterVariant character_variant, TutorialCharacterPosition position, TutorialCharacterTextPosition text_position, string text, bool slide_in = true)
    {
        // The previous character is closed first, so passing None simply clears it.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
        
        if (character_variant == TutorialCharacterVariant.None)
        {
            return;
        }
        
        MonoBehaviourSingleton<TutorialManager>.Instance.show_character(character_variant, position, text_position, text, TransformPanel, slide_in);
    }
    
    protected override void add_listeners()
    {
        base.add_listeners();
        BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
        TutorialStepBase.on_tutorial_step_dismiss_event += on_tutorial_step_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        BattleManager.on_match_making_begin_event -= on_match_making_begin_listener;
        TutorialStepBase.on_tutorial_step_dismiss_event -= on_tutorial_step_dismiss_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        // Calls the private float overload: a positive delay hides the interaction now and shows
        // it later.
        set_interaction_active(m_interaction_delay);
        
        if (m_disable_ui)
        {
            disable_ui();
        }

        if (m_hide_hud_bottom)
        {
            UIManager.HUDBottom.dismiss();
        }

        if (m_duck_music)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.duck_music();
        }
        
        MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
    }

    /// <summary>
    /// Sealed, so no subclass can override it and stop the show event from being raised here.
    /// </summary>
    protected sealed override void on_show_complete()
    {
        if (on_tutorial_show_event != null)
        {
            on_tutorial_show_event(this);
        }
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();

        if (CurrentStep != null)
        {
            CurrentStep.dismiss();
        }

        // Each flag undoes what on_show_start did for it, so the flags must not change between
        // show and dismiss.
        if (m_disable_ui)
        {
            enable_ui();
        }
        
        if (m_hide_hud_bottom)
        {
            UIManager.HUDBottom.show(UIShowSource.Untracked);
        }

        if (m_duck_music)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.lift_music();
        }

        MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
    }

    protected sealed override void on_dismiss_complete()
    {
        base.on_dismiss_complete();
        
        if (on_tutorial_dismiss_event != null)
        {
            on_tutorial_dismiss_event(this);
        }

        // In sandbox mode the object is only deactivated; otherwise it is destroyed.
        if (Bootstrapper.IsSandbox)
        {
            NGUITools.SetActive(this, false);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        // Only a TutorialManager requester is accepted.
        return requester is TutorialManager;
    }
    
    protected virtual void position_interaction() { }
    
    /// <summary>
    /// Runs at once or, after a delay, through GameHelper.wait_to_call; subclasses override
    /// position_interaction to place m_interaction.
    /// </summary>
    protected virtual void set_interaction_active()
    {
        NGUITools.SetActive(m_interaction, true);
        position_interaction();
    }

    protected virtual void on_step_complete(TutorialStepBase tutorial_step)
    {
        // Re-enables UI that a step locked on its own, but leaves the UI locked when the tutorial
        // itself locked it via m_disable_ui.
        if (tutorial_step.DisableUI && !m_disable_ui)
        {
            enable_ui();
        }
    }
    
    #endregion

    #region Instance Methods - Protected

    protected void show_step(string step_name)
    {
        // Ignored while the tutorial is not showing or the name is empty.
        if (!IsShowing || string.IsNullOrEmpty(step_name))
        {
            return;
        }

        var step_path = TUTORIAL_STEP_PATH + step_name;
        var resource_id = ResourceRecords.Instance.get_resource_id(step_path);
        show_step(resource_id);
    }

    protected void show_step(ResourceID step_resource_id)
    {
        // A null or invalid id is ignored, and the current step stays in place.
        if (!IsShowing || step_resource_id == null || !step_resource_id.IsValid)
        {
            return;
        }
        
        if (CurrentStep != null)
        {
            // Whether the old step's dismiss event reaches on_step_complete depends on whether it
            // fires before CurrentStep is reassigned below.
            CurrentStep.dismiss();
        }

        // create can return null, and CurrentStep is then left null.
        CurrentStep = ResourceManager.create<TutorialStepBase>(step_resource_id, m_anchor_steps);
        
        if (CurrentStep != null)
        {
            CurrentStep.show(this);
            
            // A step locks the UI only if the tutorial has not already done so.
            if (CurrentStep.DisableUI && !m_disable_ui)
            {
                disable_ui();
            }
        }
    }

    protected void disable_ui()
    {
        // Each HUD element is touched only while it is active, and this tutorial is passed as the
        // owner that enable_ui later passes back.
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>())
        {
            UIManager.HUDBottom.disable_input(this);
        }
        
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
        {
            UIManager.HUDTop.disable_input(this);
        }
        
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<Toaster>())
        {
            UIManager.Toaster.disable_input(this);
        }
        
        if (DisablePopups)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.toggle_input_top_popup(this, false);
        }
        
        // Screen input is toggled whatever DisablePopups returns.
        MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
    }

    protected void enable_ui()
    {
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>())
        {
            UIManager.HUDBottom.enable_input(this);
        }
        
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
        {
            UIManager.HUDTop.enable_input(this);
        }
        
        if (MonoBehaviourSingleton<UIManager>.Instance.is_active<Toaster>())
        {
            UIManager.Toaster.enable_input(this);
        }
        
        if (DisablePopups)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.toggle_input_top_popup(this, true);
        }
        
        MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
    }
    
    #endregion
    
    #region Coroutines
    
    private void set_interaction_active(float delay)
    {
        if (m_interaction == null)
        {
            return;
        }
        
        // A positive delay hides the interaction now and shows it later; zero shows it at once; a
        // negative delay leaves it as it is.
        if (delay > 0f)
        {
            NGUITools.SetActive(m_interaction, false);
            GameHelper.wait_to_call(this, set_interaction_active, delay, false);
        }
        else if (delay == 0f)
        {
            set_interaction_active();
        }
    }
    
    #endregion
    
    #region Event Listeners
    
    protected virtual void on_match_making_begin_listener(OnMatchMakingBeginEventData on_match_making_begin_event_data)
    {
        // Any matchmaking start closes the tutorial; subclasses can override this.
        dismiss();
    }
    
    private void on_tutorial_step_dismiss_listener(TutorialStepBase tutorial_step)
    {
        // The step event is static, so steps from other tutorials arrive here too; only the step
        // this tutorial tracks counts, and only while it is showing.
        if (!IsShowing || tutorial_step != CurrentStep)
        {
            return;
        }

        CurrentStep = null;
        on_step_complete(tutorial_step);
    }
    
    #endregion
}

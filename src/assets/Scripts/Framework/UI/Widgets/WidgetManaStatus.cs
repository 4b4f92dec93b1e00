/*
 * Drives one mana gem icon through ManaStatus states. Public calls such as activate, select and
 * deactivate pick the next state from the current one. set_sprite records that state and swaps the
 * sprite, and play_effect spawns effects on the gem while keeping at most one looping effect
 * tracked. A lazily made copy, WidgetAlpha, flashes the not-enough-mana glow and is then handed
 * off. initialize must run before the other methods, since it fills the sprite and transform
 * references.
 */
using UnityEngine;

public class WidgetManaStatus : ResourceBase
{
  public const string SPRITE_NAME_LOCKED = "IconManaCounter01";
  public const string SPRITE_NAME_INACTIVE = "IconManaCounter02";
  public const string SPRITE_NAME_ACTIVE_NORMAL = "IconManaCounter03";
  public const string SPRITE_NAME_ACTIVE_NORMAL_GLOW = "IconManaCounter04";
  public const string SPRITE_NAME_ACTIVE_BONUS = "IconManaCounter05";
  public const string SPRITE_NAME_ACTIVE_BONUS_GLOW = "IconManaCounter06";
  public const string SPRITE_NAME_NOT_ENOUGH_MANA = "IconManaCounter07";
  public const string SPRITE_NAME_NOT_ENOUGH_MANA_GLOW = "IconManaCounter08";

  [SerializeField] private UITweener m_tween_activate;
  [SerializeField] private UITweener m_tween_not_enough_mana;

  private VisualEffectBase m_effect_looping;
  private UISprite m_sprite;
  private ManaStatus m_status;
  private Transform m_transform;
  private WidgetManaStatus m_widget_alpha;

  public WidgetManaStatus WidgetAlpha
  {
    get
    {
      if (m_widget_alpha == null)
      {
        // The copy is created under the same parent and placed at this gem's world position and
        // rotation.
        m_widget_alpha = UIPrefabReferences.instantiate<WidgetManaStatus>(m_transform.parent);
        m_widget_alpha.initialize();
        m_widget_alpha.m_transform.SetPositionAndRotation(m_transform.position, m_transform.rotation);
      }

      return m_widget_alpha;
    }
  }

  public void initialize()
  {
    m_sprite = GetComponent<UISprite>();
    m_transform = transform;
  }

  public void activate(bool is_bonus)
  {
    if (is_active() == false)
    {
      // The activate tween plays only when the gem wasn't already active.
      UIHelper.play_tween(m_tween_activate);
    }

    if (is_bonus)
    {
      play_effect(VisualEffectType.ManaGemActivateBonus);
      set_sprite(ManaStatus.ActiveBonus);
    }
    else
    {
      play_effect(VisualEffectType.ManaGemActivateNormal);
      set_sprite(ManaStatus.ActiveNormal);
    }
  }

  public void deactivate()
  {
    // Any status ordered after Inactive counts as active, so this check and is_active depend on
    // the order in which ManaStatus is declared.
    if (m_status > ManaStatus.Inactive)
    {
      switch (m_status)
      {
      case ManaStatus.ActiveNormal:
      case ManaStatus.ActiveNormalGlow:
        stop_effect_looping();
        play_effect(VisualEffectType.ManaGemDestroy);
        break;
      case ManaStatus.ActiveBonus:
      case ManaStatus.ActiveBonusGlow:
        stop_effect_looping();
        play_effect(VisualEffectType.ManaGemDestroyBonus);
        break;
      }

      set_sprite(ManaStatus.Inactive);
    }
  }

  public void deselect()
  {
    switch (m_status)
    {
    case ManaStatus.ActiveNormalGlow:
      stop_effect_looping();
      set_sprite(ManaStatus.ActiveNormal);
      break;
    case ManaStatus.ActiveBonusGlow:
      stop_effect_looping();
      set_sprite(ManaStatus.ActiveBonus);
      break;
    case ManaStatus.ActiveBonusNotEnoughMana:
      // A gem showing the not-enough-mana sprite goes back to Locked.
      set_sprite(ManaStatus.Locked);
      break;
    }
  }

  public bool is_active()
  {
    return m_status > ManaStatus.Inactive;
  }

  public bool is_active(bool is_bonus)
  {
    switch (m_status)
    {
    case ManaStatus.ActiveNormal:
    case ManaStatus.ActiveNormalGlow: return (is_bonus == false);
    case ManaStatus.ActiveBonus:
    case ManaStatus.ActiveBonusGlow: return is_bonus;
    default: return false;
    }
  }

  public void reset()
  {
    stop_effect_looping();
    set_sprite(ManaStatus.Locked);
  }

  public void select()
  {
    switch (m_status)
    {
    case ManaStatus.ActiveNormal:
      play_effect(VisualEffectType.ManaGemActivateNormalGlow);
      set_sprite(ManaStatus.ActiveNormalGlow);
      break;
    case ManaStatus.ActiveBonus:
      play_effect(VisualEffectType.ManaGemActivateBonusGlow);
      set_sprite(ManaStatus.ActiveBonusGlow);
      break;
    case ManaStatus.Locked:
      // A locked gem shows the not-enough-mana sprite while it is selected.
      set_sprite(ManaStatus.ActiveBonusNotEnoughMana);
      break;
    }
  }

  public void show_not_enough_mana()
  {
    if (m_status != ManaStatus.ActiveBonusNotEnoughMana)
    {
      return;
    }

    WidgetAlpha.gameObject.SetActive(true);
    WidgetAlpha.set_sprite(ManaStatus.ActiveBonusNotEnoughManaGlow);
    UIHelper.play_tween(WidgetAlpha.m_tween_not_enough_mana);
    // Forgetting the copy hands it off: it keeps playing on its own, OnDisable no longer returns
    // it, and the next call makes a fresh one.
    m_widget_alpha = null;
  }

  public void on_not_enough_mana_tweens_finished()
  {
    // On a handed-off copy, this call is what finally returns it to the pool.
    return_to_pool();
  }

  private void set_sprite(ManaStatus status)
  {
    // The same status is ignored, so a new gem, which starts at ManaStatus's default value,
    // doesn't get its sprite set when asked for that value.
    if (status == m_status)
    {
      return;
    }

    m_status = status;

    switch (status)
    {
    case ManaStatus.Locked: m_sprite.spriteName = SPRITE_NAME_LOCKED; break;
    case ManaStatus.Inactive: m_sprite.spriteName = SPRITE_NAME_INACTIVE; break;
    case ManaStatus.ActiveNormal: m_sprite.spriteName = SPRITE_NAME_ACTIVE_NORMAL; break;
    case ManaStatus.ActiveNormalGlow: m_sprite.spriteName = SPRITE_NAME_ACTIVE_NORMAL_GLOW; break;
    case ManaStatus.ActiveBonus: m_sprite.spriteName = SPRITE_NAME_ACTIVE_BONUS; break;
    case ManaStatus.ActiveBonusGlow: m_sprite.spriteName = SPRITE_NAME_ACTIVE_BONUS_GLOW; break;
    case ManaStatus.ActiveBonusNotEnoughMana: m_sprite.spriteName = SPRITE_NAME_NOT_ENOUGH_MANA; break;
    case ManaStatus.ActiveBonusNotEnoughManaGlow: m_sprite.spriteName = SPRITE_NAME_NOT_ENOUGH_MANA_GLOW; break;
    // Unknown values fall back to the locked sprite.
    default: m_sprite.spriteName = SPRITE_NAME_LOCKED; break;
    }
  }

  private void play_effect(VisualEffectType effect_type)
  {
    VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(effect_type, m_transform);

    if (visual_effect.IsLooping)
    {
      // A new looping effect stops and replaces the tracked one; one-shot effects are not tracked.
      stop_effect_looping();
      m_effect_looping = visual_effect;
    }
  }

  private void stop_effect_looping()
  {
    if (m_effect_looping != null)
    {
      m_effect_looping.stop();
      m_effect_looping = null;
    }
  }

  private void OnDisable()
  {
    stop_effect_looping();

    if (m_widget_alpha != null)
    {
      // A copy that has not yet been handed off goes back to the pool along with this gem.
      m_widget_alpha.return_to_pool();
      m_widget_alpha = null;
    }
  }
}

/*
 * Shows, over a board tile, how a planned action would change one unit: current versus preview HP
 * and attack damage, an HP bar for the unit's side, and death or deathrattle markers. populate
 * compares a preview copy of the unit with its current state, and refresh then applies individual
 * actions. Random effects replace the predicted number with a question mark. Once a random HP or
 * attack change is shown, its flag stays set and blocks further updates to that stat until
 * return_to_pool clears it.
 */
using UnityEngine;

public class WidgetBoardPreview : WidgetBoardBase
{
  /*================
  * Private Fields - Serialized
  *================*/
  [SerializeField] private GameObject m_display_attack;

  [SerializeField] private GameObject m_display_death;

  [SerializeField] private GameObject m_display_deathrattle;

  [SerializeField] private GameObject m_display_hp;

  [SerializeField] private UIGrid m_grid;

  [SerializeField] private WidgetProgressBarPreview m_hp_bar_enemy;

  [SerializeField] private WidgetProgressBarPreview m_hp_bar_local;

  [SerializeField] private UILabel m_label_attack_current;

  [SerializeField] private UILabel m_label_attack_preview;

  [SerializeField] private UILabel m_label_hp_current;

  [SerializeField] private UILabel m_label_hp_preview;

  /// <summary>
  /// Preview values use the increase color when they are above the current value and the decrease
  /// color otherwise.
  /// </summary>
  [SerializeField] private Color m_color_decrease = Color.white;

  [SerializeField] private Color m_color_increase = Color.white;

  private WidgetProgressBarPreview m_hp_bar;
  /// <summary>
  /// Latches set once a random effect has been shown for attack or HP. While set, the matching
  /// refresh methods return early, and the HP latch also stops refresh from changing the death and
  /// deathrattle markers.
  /// </summary>
  private bool m_is_attack_probabalistic = false;
  private bool m_is_hp_probabalistic = false;
  /// <summary>
  /// m_unit_current may be null. In that case the preview unit's base attack and max HP are used as
  /// the current values.
  /// </summary>
  private UnitBase m_unit_current;
  private UnitBase m_unit_preview;

  /*================
  * Initialization Methods
  *================*/
  public static bool is_previewable(UnitActionBase unit_action)
  {
    if (unit_action is BattleEventTargeted)
      return true;
    if (unit_action is UnitActionDie)
      return true;
    if (unit_action is UnitActionDeathrattle)
      return true;

    return false;
  }

  public override void return_to_pool()
  {
    // Clears the latches and unit references so the next populate starts from a blank state.
    base.return_to_pool();
    m_is_attack_probabalistic = false;
    m_is_hp_probabalistic = false;
    m_unit_current = null;
    m_unit_preview = null;
  }

  /*================
  * Public Methods
  *================*/
  public void populate(UnitBase unit_preview, UnitBase unit_current)
  {
    m_unit_current = unit_current;
    m_unit_preview = unit_preview;
    // A null preview hides the widget and nothing else is updated.
    if (null == m_unit_preview)
    {
      NGUITools.SetActive(this, false);
      return;
    }

    NGUITools.SetActive(this, true);
    NGUITools.SetActive(m_display_death, false);
    NGUITools.SetActive(m_display_deathrattle, false);

    // Uses the current unit's tile, falling back to the preview unit's tile when there is no
    // current unit.
    var position = null != unit_current ? unit_current.BoardPosition : unit_preview.BoardPosition;
    snap_to_tile(position);
    refresh_hp();
    refresh_attack_damage();
    m_grid.Reposition();
  }

  public void refresh(UnitActionBase action)
  {
    if (null == action)
      return;

    // Targeted events go to refresh_targeted and skip the death handling below.
    if (action is BattleEventTargeted)
    {
      refresh_targeted(action as BattleEventTargeted);
      return;
    }

    if (m_is_hp_probabalistic)
      return;

    // A death marker appears only when no deathrattle marker is showing, and a deathrattle
    // replaces any death marker, so the deathrattle marker wins in either order.
    if (action is UnitActionDie && !m_display_deathrattle.activeSelf)
    {
      NGUITools.SetActive(m_display_death, true);
    }
    else if (action is UnitActionDeathrattle)
    {
      NGUITools.SetActive(m_display_death, false);
      NGUITools.SetActive(m_display_deathrattle, true);
    }
  }

  /*================
  * Private Methods
  *================*/
  protected override Transform get_widget_anchor(IntVector2 position)
  {
    var board_manager = MonoBehaviourSingleton<BoardManager>.Instance;
    return board_manager.get_widget_preview_anchor_from_index(position);
  }

  private void refresh_attack_damage()
  {
    if (m_is_attack_probabalistic)
      return;

    // Without a current unit, base attack is compared with the preview total; for example, base 3
    // and total 5 shows 3 and 5 in the increase color. Equal values hide the attack row.
    var current = null != m_unit_current ? m_unit_current.AttackDamageTotal : m_unit_preview.AttackDamageBase;
    var preview = m_unit_preview.AttackDamageTotal;
    NGUITools.SetActive(m_display_attack, current != preview);
    if (current == preview)
      return;

    m_label_attack_current.text = current.ToString();
    m_label_attack_preview.color = preview > current ? m_color_increase : m_color_decrease;
    m_label_attack_preview.text = preview.ToString();
  }

  private void refresh_attack_damage(BattleEventTargeted targeted_event)
  {
    if (m_is_attack_probabalistic)
      return;

    // A probabalistic on a non-probabalistic target must make sure the caller does not have a lock on the probabalistic data alrady (the effect duplicates don't always)
    if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
      return;

    // Only a property change that touches attack damage, with a random effect or target, is shown.
    // It sets the latch and shows ? in the buff or debuff color.
    var probabalistic = targeted_event.IsEffectProbabalistic || targeted_event.IsTargetProbabalistic;
    var modify_property = targeted_event as BattleEventModifyProperty;
    if (!probabalistic || modify_property == null || !modify_property.ModifiesAttackDamage)
      return;

    m_is_attack_probabalistic = true;
    var current = null != m_unit_current ? m_unit_current.AttackDamageTotal : m_unit_preview.AttackDamageBase;
    NGUITools.SetActive(m_display_attack, true);
    m_label_attack_current.text = current.ToString();
    m_label_attack_preview.color = modify_property.StatusEffectType == StatusEffectType.AttackBuff ? m_color_increase : m_color_decrease;
    m_label_attack_preview.text = "?";
  }

  private void refresh_hp()
  {
    if (m_is_hp_probabalistic)
      return;

    // Without a current unit, max HP counts as current; for example, max 10 and preview 7 shows 10
    // and 7 in the decrease color.
    var current = null != m_unit_current ? m_unit_current.CurrentHP : m_unit_preview.MaxHP;
    var preview = m_unit_preview.CurrentHP;
    NGUITools.SetActive(m_display_hp, current != preview);

    if (current == preview)
    {
      NGUITools.SetActive(m_hp_bar_enemy, false);
      NGUITools.SetActive(m_hp_bar_local, false);
      return;
    }

    m_label_hp_current.text = current.ToString();
    m_label_hp_preview.color = preview > current ? m_color_increase : m_color_decrease;
    m_label_hp_preview.text = preview.ToString();

    // Only the bar for the unit's side is shown: the enemy bar for enemy units and the local bar
    // otherwise.
    m_hp_bar = m_unit_preview.Owner.BattlePlayerType == BattlePlayerType.Enemy ? m_hp_bar_enemy : m_hp_bar_local;
    NGUITools.SetActive(m_hp_bar_enemy, m_hp_bar_enemy == m_hp_bar);
    NGUITools.SetActive(m_hp_bar_local, m_hp_bar_local == m_hp_bar);

    // The bar scale covers current, preview and max HP, so a preview above max still fits; for
    // example, 10, 12 and max 10 give a scale of 12.
    var max = Mathf.Max(current, preview, m_unit_preview.MaxHP);
    m_hp_bar.populate(current, preview, max);
    m_hp_bar.play();
  }

  private void refresh_hp(BattleEventTargeted targeted_event)
  {
    if (m_is_hp_probabalistic)
      return;

    // A probabalistic on a non-probabalistic target must make sure the caller does not have a lock on the probabalistic data alrady (the effect duplicates don't always)
    if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
      return;

    var probabalistic = targeted_event.IsEffectProbabalistic || targeted_event.IsTargetProbabalistic;
    var damaging = targeted_event as BattleEventDamage;
    var healing = targeted_event as BattleEventHeal;
    if (damaging == null && healing == null)
      return;

    // Only random damage or healing changes the display here.
    if (!probabalistic)
      return;

    m_is_hp_probabalistic = true;

    var current = null != m_unit_current ? m_unit_current.CurrentHP : m_unit_preview.MaxHP;
    NGUITools.SetActive(m_display_hp, true);
    NGUITools.SetActive(m_label_hp_preview, true);
    // Hides the death marker; with the latch now set, refresh will not show it again for this
    // preview.
    NGUITools.SetActive(m_display_death, false);

    m_label_hp_current.text = current.ToString();
    m_label_hp_preview.color = targeted_event is BattleEventDamage ? m_color_decrease : m_color_increase;
    m_label_hp_preview.text = "?";

    m_hp_bar = m_unit_preview.Owner.BattlePlayerType == BattlePlayerType.Enemy ? m_hp_bar_enemy : m_hp_bar_local;
    NGUITools.SetActive(m_hp_bar_enemy, m_hp_bar_enemy == m_hp_bar);
    NGUITools.SetActive(m_hp_bar_local, m_hp_bar_local == m_hp_bar);

    var max = Mathf.Max(current, m_unit_preview.MaxHP);
    // The bar uses current HP as both the start and end values, leaving the change unshown while
    // the label reads ?.
    m_hp_bar.populate(current, current, max);
    m_hp_bar.play();
  }

  private void refresh_targeted(BattleEventTargeted targeted_event)
  {
    if (null == targeted_event)
      return;

    // A probabalistic on a non-probabalistic target must make sure the caller does not have a lock on the probabalistic data alrady (the effect duplicates don't always)
    if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
      return;

    // HP is handled before attack; each repeats the target check and can set its own latch on its
    // own.
    refresh_hp(targeted_event);
    refresh_attack_damage(targeted_event);
    m_grid.Reposition();
  }
}

/*
 * Plays a loot box's show animation and reports IsBusy from the start of show until
 * on_show_finished_receiver is called. reset restores the animated parent's scale.
 */
using UnityEngine;

public class LootDropBox: ResourceBase
{
  public bool IsBusy { get; private set; }

  public void show()
  {
    IsBusy = true;
    m_animation.Play();
  }

  public void reset()
  {
    m_animation_scale_parent.localScale = MathHelper.VECTOR3_ONE;
  }

  public void on_show_finished_receiver()
  {
    IsBusy = false;
  }

  [SerializeField] private Animation m_animation;
  [SerializeField] private Transform m_animation_scale_parent;
}

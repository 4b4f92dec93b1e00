/*
 * Drives a reward crate's look. populate picks top and bottom sprites by tier and resets the
 * animation. The play methods then cross-fade to the idle or open clip, using the gold pair when
 * the tier equals TIER_GOLD. populate should run first, since both play methods read the stored
 * tier.
 */
using UnityEngine;

public class WidgetRewardCrate : MonoBehaviour
{
	private const int TIER_GOLD = 2;
	
	[SerializeField] Animation m_animation;
	[SerializeField] AnimationClip m_anim_clip_idle;
	[SerializeField] AnimationClip m_anim_clip_open;
	[SerializeField] AnimationClip m_anim_clip_gold_idle;
	[SerializeField] AnimationClip m_anim_clip_gold_open;
	[SerializeField] WidgetIcon2D m_sprite_bottom;
	[SerializeField] WidgetIcon2D m_sprite_top;
	[SerializeField] string[] m_sprite_names_bottom;
	[SerializeField] string[] m_sprite_names_top;
	
	int m_tier = 0;
	
	
	public void populate(int tier)
	{
		m_tier = tier;
		// tier indexes both sprite name arrays directly, so it must be within both arrays' bounds.
		m_sprite_top.change_sprite(m_sprite_names_top[tier]);
		m_sprite_bottom.change_sprite(m_sprite_names_bottom[tier]);
		UIHelper.reset(m_animation);
	}
	
	public void play_idle_animation()
	{
		AnimationClip clip = (m_tier == TIER_GOLD) ? m_anim_clip_gold_idle : m_anim_clip_idle;
		m_animation.CrossFade(clip.name);
	}

	/// <summary>
	/// Returns the open clip's length in seconds so callers can wait for it to finish, and plays
	/// the crate-open sound alongside.
	/// </summary>
	public float play_open_animation()
	{
		AnimationClip clip = (m_tier == TIER_GOLD) ? m_anim_clip_gold_open : m_anim_clip_open;
		AnimationState state = m_animation[clip.name];
		m_animation.CrossFade(clip.name);
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIRewardCrateOpen);
		return state.length;
	}
}

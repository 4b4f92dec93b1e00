/*
 * A loot box that turns into its reward when pressed. populate() creates the box from
 * LootDropManager, shows the box anchor and hides the reward anchor. populate(reward) builds a
 * card, premium currency or soft currency widget under the reward anchor. OnPress swaps the box
 * for the reward once, provided a reward widget exists. return_to_pool hands both child objects
 * back before the widget itself.
 */
using UnityEngine;

public class WidgetLootDropReward : ResourceBase
{
	private const string GAME_OBJECT_NAME = "WidgetLootDropReward";

	public bool HasRevealedReward { get; private set; }
	[SerializeField]
	private Transform m_anchor_box;
	[SerializeField]
	private Transform m_anchor_reward;
	[SerializeField]
	private PlaySoundData m_play_sound_data_reveal;
	
	private LootDropBox m_box;
	private ResourceBase m_reward_widget;

	/// <summary>
	/// The children go back first so they are not pooled still attached to this widget.
	/// </summary>
	public override void return_to_pool()
	{
		if(m_box != null)
		{
			m_box.return_to_pool();
			m_box = null;
		}
		if(m_reward_widget != null)
		{
			m_reward_widget.return_to_pool();
			m_reward_widget = null;
		}
		base.return_to_pool();
	}

	/// <summary>
	/// Resets HasRevealedReward, so a widget reused from the pool can be revealed again.
	/// </summary>
	public void populate()
	{
		gameObject.name = GAME_OBJECT_NAME;
		m_box = MonoBehaviourSingleton<LootDropManager>.Instance.create_box(m_anchor_box);
		NGUITools.SetLayer(m_box.gameObject, LayerDefinitions.UI);
		m_box.reset();
		NGUITools.SetActive(m_box, true);
		NGUITools.SetActive(m_anchor_box, true);
		NGUITools.SetActive(m_anchor_reward, false);
		HasRevealedReward = false;
	}
	
	public void populate(LootDropRewardBase reward)
	{
		// Only the first reward is kept. Later calls are ignored until return_to_pool clears it.
		if(m_reward_widget != null) return;
		if(reward is LootDropRewardCards)
		{
			WidgetLootDropRewardCards widget = 
				UIPrefabReferences.instantiate<WidgetLootDropRewardCards>(m_anchor_reward);
			widget.gameObject.SetActive(true);
			widget.populate(reward as LootDropRewardCards);
			m_reward_widget = widget;
		}
		else if(reward is LootDropRewardCurrency)
		{
			LootDropRewardCurrency temp = reward as LootDropRewardCurrency;
			if(temp.ChangeData.PlayerResourceType == PlayerResourceType.CurrencyPremium)
			{
				WidgetLootDropRewardCurrencyPremium widget = 
					UIPrefabReferences.instantiate<WidgetLootDropRewardCurrencyPremium>(m_anchor_reward);
				widget.gameObject.SetActive(true);
				widget.populate(temp);
				m_reward_widget = widget;
			}
			else if(temp.ChangeData.PlayerResourceType == PlayerResourceType.CurrencySoft)
			{
				WidgetLootDropRewardCurrencySoft widget = 
					UIPrefabReferences.instantiate<WidgetLootDropRewardCurrencySoft>(m_anchor_reward);
				widget.gameObject.SetActive(true);
				widget.populate(temp);
				m_reward_widget = widget;
			}
		}
	}

	public void OnPress()
	{
		// Revealing happens once and only after a reward widget exists. Repeated presses do
		// nothing.
		if(HasRevealedReward || m_reward_widget == null) return;
		Transform parent_transform = transform.parent;
		// The parent's rotation is reset so the revealed reward faces the viewer.
		if(parent_transform != null) parent_transform.localRotation = MathHelper.QUATERNION_IDENTITY;
		NGUITools.SetActive(m_anchor_box, false);
		NGUITools.SetActive(m_anchor_reward, true);
		HasRevealedReward = true;
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data_reveal);
	}
}

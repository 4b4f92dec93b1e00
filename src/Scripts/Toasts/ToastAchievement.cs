using UnityEngine;

/// <summary>
/// Toast achievement.
/// </summary>
public class ToastAchievement : ToastBase
{
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Variables for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// [SerializeField] <see langword="private"/> WidgetIcon2D m_sprite_icon;.
	/// </summary>
	/// 
	[SerializeField]
	private WidgetIcon2D m_sprite_icon;	
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Functions for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// <see langword="public"/> <see langword="override"/> <see langword="void"/> show().
	/// </summary>
	/// 
	public override void show()
	{
		base.show();
		// Takes the first group with a claimable tier; the icon is left unchanged when there is
		// none or m_sprite_icon is unset.
		AchievementGroup achievement_group = Main.AchievementManager.AchievementGroups.Find(match: x => x.IsTierClaimable);
		// Show.
		if (m_sprite_icon != null && achievement_group != null)
		{
			m_sprite_icon.change_sprite(sprite_name: achievement_group.Sprite,
			atlas: null);
		}
	}
	/// <summary>
	/// <see langword="public"/> <see langword="override"/> <see langword="void"/>
	/// on_click().
	/// </summary>
	/// 
	public override void on_click()
	{
		base.on_click();
		// Checked again on click because the tier may have been claimed since the toast appeared;
		// with none left, only the base click runs.
		if (is_relevant())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenAchievements>().show(source: UIShowSource.Untracked);
		}
	}
	/// <summary>
	/// <see langword="public"/> <see langword="override"/> <see langword="bool"/>
	/// is_relevant().
	/// </summary>
	/// 
	/// <returns>The relevant.</returns>
	public override bool is_relevant()
	{
		AchievementGroup achievement_group = Main.AchievementManager.AchievementGroups.Find(
		match: x => x.IsTierClaimable);
		// Same search as show, so relevance and the shown icon refer to the same group.
		return achievement_group != null;
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// on_show_tweens_finished().
	/// </summary>
	/// 
	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		// The countdown restarts from the full duration each time the show tweens finish.
		m_remaining_wait = m_wait_duration;
		StartCoroutine(routine: waiting_coroutine());	
	}
}

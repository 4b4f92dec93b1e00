/*
 * Offers the platform's social service actions: opening achievements and signing out. After the
 * achievements UI is requested, a check dismisses this popup when the platform is unsupported or
 * the player is no longer logged in.
 */
using UnityEngine;

public class PopupGameSocial : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	private const string TITLE_GAME_CENTER = "LABEL_GAMECENTER";
	private const string TITLE_GOOGLE_PLAY = "LABEL_GOOGLE_PLAY_GAMES";

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	/// <summary>
	/// iOS maps to Game Center, Amazon to UNSUPPORTED, and every other platform to Google.
	/// </summary>
	private AccountServiceType PlatformSocialType
	{
		get
		{
			if (Platforms.IsiOS)
			{
				return AccountServiceType.APPLE_GAMECENTER;
			}
			else if (Platforms.IsAmazon)
			{
				return AccountServiceType.UNSUPPORTED;
			}
			else
			{
				return AccountServiceType.GOOGLE;
			}
		}
	}

	#endregion



	#region Fields

	[SerializeField]
	private WidgetIcon2D[]	m_icons_social = null;
	[SerializeField]
	private UILabel			m_label_title = null;

	#endregion



	#region Methods

	public void on_achievements_click()
	{
		Social.ShowAchievementsUI();
		GameHelper.wait_to_call(this, check_for_logout, 0f, false);
	}

	public void on_sign_out_click()
	{
		if (Platforms.IsAmazon)
		{
			return;
		}
		// Sign-out on Amazon does nothing; elsewhere the logout confirmation gets this popup's
		// dismiss as its callback.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialLogoutConfirmation>().show(PlatformSocialType, dismiss);
	}

	public override void localize_strings()
	{
		// Only iOS uses the Game Center title; Amazon shares the Google Play title.
		m_label_title.text = Localization.Get(Platforms.IsiOS ? TITLE_GAME_CENTER : TITLE_GOOGLE_PLAY);
	}

	private void check_for_logout()
	{
		AccountServiceType platformSocialType = PlatformSocialType;
		if ((platformSocialType == AccountServiceType.UNSUPPORTED) || !SocialManager.is_logged_in(platformSocialType))
		{
			dismiss();
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		UIHelper.set_sprite(m_icons_social, UIManager.get_social_icon_name(PlatformSocialType));
	}

	#endregion
}

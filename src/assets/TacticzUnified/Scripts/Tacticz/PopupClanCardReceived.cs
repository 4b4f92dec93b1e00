/*
 * Shows the clan cards donated to the player once it is safe to do so. show_if_pending leaves
 * Pending set while a loading screen, the matchmaking screen or a tutorial is active so a later
 * call can try again, and clears it when there are no received cards or once the popup is shown.
 * on_show_start asks the widget whether there is anything to show and either fills the scroll list
 * and flyoffs from the widget's cards or dismisses at once.
 */
using UnityEngine;

public class PopupClanCardReceived : PopupScrollable
{
	[SerializeField]
	private WidgetClanCardReceived m_widget_clan_card_received;

	public static bool Pending { get; set; }

	public static bool show_if_pending()
	{
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>())
		{
			return false;
		}
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenMatchMaking>())
		{
			return false;
		}
		if (!PopupClanCardReceived.Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		if (MonoBehaviourSingleton<DonationManager>.Instance.CardsReceived.Count == 0)
		{
			PopupClanCardReceived.Pending = false;
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanCardReceived>().show();
		PopupClanCardReceived.Pending = false;
		return true;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		switch (this.m_widget_clan_card_received.on_show())
		{
		// fetch_data has to run before the totals and flyoffs, since it hands the widget's
		// received cards to the scroll list.
		case WidgetClanCardReceived.ShowError.None:
			this.fetch_data();
			this.m_widget_clan_card_received.populate_totals();
			this.m_widget_clan_card_received.try_show_card_flyoffs();
			this.m_widget_clan_card_received.try_show_currency_soft_flyoffs(this);
			break;
		// Any other error value leaves the popup open without filling it.
		case WidgetClanCardReceived.ShowError.NoCardsReceived:
			this.dismiss();
			break;
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		this.m_widget_clan_card_received.on_dismiss();
	}

	protected override void fetch_data()
	{
		this.on_data_available(this.m_widget_clan_card_received.CardsReceived);
	}
}

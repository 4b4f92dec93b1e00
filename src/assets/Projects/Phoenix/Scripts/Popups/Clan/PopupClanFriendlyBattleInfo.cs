/// <summary>
/// Shows one friendly battle's details in a WidgetScrollableBattle on the same GameObject, fetched
/// in Awake and filled by show(BattleInfo). While listeners are registered, clicking any card slot
/// that holds a card opens PopupCardInfo for that card.
/// </summary>
public class PopupClanFriendlyBattleInfo : PopupBase
{
	public BattleInfo Data { get; private set; }
	
	private WidgetScrollableBattle m_widget_battle;

	public void show(BattleInfo data)
	{
		show(UIShowSource.Untracked);
		m_widget_battle.populate(data);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
	}

	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		if (IsShowing && slot != null && slot.CardReference != null)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().show(slot.CardReference);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_widget_battle = GetComponent<WidgetScrollableBattle>();
	}
}

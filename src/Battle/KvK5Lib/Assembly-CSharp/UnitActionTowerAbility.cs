/// <summary>
/// An attack action tied to a card play: it forwards visual spawning to that play, and after its
/// own base completion notifies that play.
/// </summary>
public class UnitActionTowerAbility : UnitActionAttack
{
	private CardActionPlay  m_play_action = null;

	public UnitActionTowerAbility(CardActionPlay play_action, UnitBase unit, IntVector2 target) 
		: base(unit, target, false)
	{
		m_play_action = play_action;
	}

	public void spawn_visuals()
	{
		m_play_action.spawn_visuals();
	}
	
	protected override void on_complete ()
	{
		base.on_complete();
		m_play_action.on_tower_ability_action_complete();
	}
}

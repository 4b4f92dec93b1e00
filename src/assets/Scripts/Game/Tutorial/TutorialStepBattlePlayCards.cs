/// <summary>
/// Tutorial step battle  play cards.
/// </summary>
public class TutorialStepBattlePlayCards : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattlePlayCards() : base()
    {
    }
    /// @endcond

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        // Paired with the removal in remove_listeners, so the handler is attached only while the
        // listeners are active.
        WidgetTutorialCharacter.on_tutorial_character_ok_clicked_event += on_tutorial_character_ok_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        WidgetTutorialCharacter.on_tutorial_character_ok_clicked_event -= on_tutorial_character_ok_clicked_listener;
    }

    protected override void on_show()
    {
        // Darkens every card the local player cannot cast right now, the tower card first and then
        // each card in hand, so only playable cards stay lit.
        base.on_show();

        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        WidgetHand hand = screen_battle.PlayerHand;

        BattlePlayer battle_player = m_battle.get_player(BattlePlayerType.Local);
        // can_cast_card returns PlayerActionError.None for a castable card; any other value counts
        // as not castable.
        if (battle_player.can_cast_card(battle_player.TowerCard) != PlayerActionError.None)
        {
            WidgetCardBase widget_card = hand.get_widget_card(battle_player.TowerCard);
            // A card with no widget in the hand is skipped.
            if (widget_card != null)
                widget_card.darken(true);
        }

        for (int i = 0; i < battle_player.Hand.Count; ++i)
        {
            CardReferenceBase card_reference = battle_player.Hand[i];
            if (battle_player.can_cast_card(card_reference) == PlayerActionError.None)
                continue;
            WidgetCardBase widget_card = hand.get_widget_card(card_reference);
            if (widget_card != null)
                widget_card.darken(true);
        }

        // The arrow is shown after m_tutorial_arrow_delay through wait_to_call, not in the same
        // call as the darkening.
        GameHelper.wait_to_call(this, show_arrow, m_tutorial_arrow_delay);
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_tutorial_character_ok_clicked_listener()
    {
        // Clicking the tutorial character's OK button ends the step.
        dismiss();
    }

    private void show_arrow()
    {
        WidgetTutorialCharacter tutorial_character = MonoBehaviourSingleton<TutorialManager>.Instance.Character;
        // If no tutorial character exists when the delay runs out, no arrow is shown.
        if (tutorial_character == null)
            return;
        // show_arrow gets this step's transform and the transform of the character's OK button.
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(m_transform, tutorial_character.TransformOkButton);
    }
}

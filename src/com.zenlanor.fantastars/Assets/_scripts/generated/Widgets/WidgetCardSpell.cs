/*
 * Spell card widget that accepts a board position only when both the base check and its card allow
 * it.
 */
using UnityEngine;

public class WidgetCardSpell : WidgetCardExternalBase
{
	protected override bool is_valid_target(IntVector2 board_position)
	{
		if (!base.is_valid_target(board_position))
		{
			return false;
		}
		return CardReference.is_valid_target(board_position);
	}
}

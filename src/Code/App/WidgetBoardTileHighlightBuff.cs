/*
 * Declares nothing of its own, so it behaves exactly like WidgetBoardTileHighlight.
 */
using UnityEngine;

public class WidgetBoardTileHighlightBuff : WidgetBoardTileHighlight {
}

/*
 * An enemy-side tower info widget with no code beyond its base class.
 */
using UnityEngine;

public class WidgetBoardTowerEnemyInfo : WidgetBoardTowerInfo
{
}

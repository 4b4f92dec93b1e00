/*
 * Tower card widget that adds nothing beyond WidgetCardExternalBase.
 */
using UnityEngine;

public class WidgetCardTower : WidgetCardExternalBase
{
}

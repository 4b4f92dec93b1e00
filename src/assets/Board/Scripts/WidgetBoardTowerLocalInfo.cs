/*
 * Makes the abstract tower info widget concrete without adding any members.
 */
using UnityEngine;

public class WidgetBoardTowerLocalInfo : WidgetBoardTowerInfo
{
}

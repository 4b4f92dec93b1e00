/*
 * Plain chat message row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageNormal : WidgetChatMessageBase
{
}

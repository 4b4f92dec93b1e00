/*
 * Plain chat row variant with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageNormalSelf : WidgetChatMessageBase
{
}

/*
 * Friendly battle chat row relying entirely on WidgetChatMessageBase behavior.
 */
using UnityEngine;

public class WidgetChatFriendlyBattleSelf : WidgetChatMessageBase
{
}

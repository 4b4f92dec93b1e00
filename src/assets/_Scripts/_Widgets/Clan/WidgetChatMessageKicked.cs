/*
 * Kick chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageKicked : WidgetChatMessageBase
{
}

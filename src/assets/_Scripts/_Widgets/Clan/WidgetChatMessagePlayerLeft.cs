/*
 * Player-left chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessagePlayerLeft : WidgetChatMessageBase
{
}

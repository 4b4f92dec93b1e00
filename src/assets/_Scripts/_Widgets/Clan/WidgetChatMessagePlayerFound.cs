/*
 * Player-found chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessagePlayerFound : WidgetChatMessageBase
{
}

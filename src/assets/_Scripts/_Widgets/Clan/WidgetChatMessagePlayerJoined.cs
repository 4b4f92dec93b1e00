/*
 * Player-joined chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessagePlayerJoined : WidgetChatMessageBase
{
}

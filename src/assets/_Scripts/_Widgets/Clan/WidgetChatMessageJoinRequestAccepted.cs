/*
 * Accepted-join chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageJoinRequestAccepted : WidgetChatMessageBase
{
}

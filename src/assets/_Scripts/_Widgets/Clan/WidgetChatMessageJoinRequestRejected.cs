/*
 * Rejected-join chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageJoinRequestRejected : WidgetChatMessageBase
{
}

/*
 * Card request chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageCardRequest : WidgetChatMessageBase
{
}

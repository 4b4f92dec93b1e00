/*
 * Demotion chat row with no behavior beyond WidgetChatMessageBase.
 */
using UnityEngine;

public class WidgetChatMessageDemoted : WidgetChatMessageBase
{
}

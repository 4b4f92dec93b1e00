/*
 * When a click is detected, runs every delegate in m_messages.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnInputClickMessenger : OnInputClickBase
{
    public List<EventDelegate> m_messages = new List<EventDelegate>();

    public override void on_click()
    {
        EventDelegate.Execute(m_messages);
    }
}

/*
 * On each new touch, runs every delegate in m_messages.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnInputPressMessenger : OnInputPressBase
{
    public List<EventDelegate> m_messages = new List<EventDelegate>();

    public override void on_press()
    {
        EventDelegate.Execute(m_messages);
    }
}

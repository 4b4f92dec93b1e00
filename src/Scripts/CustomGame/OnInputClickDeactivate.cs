/*
 * When a click is detected, deactivates m_target if it is set.
 */
using UnityEngine;

public class OnInputClickDeactivate : OnInputClickBase
{
    [SerializeField] private GameObject m_target;

    public override void on_click()
    {
        if (m_target != null)
        {
            m_target.SetActive(false);
        }
    }
}

/*
 * While the object is held down, it sends m_message to its own GameObject once m_delay has passed,
 * and again every m_click_rate seconds. Releasing or a new press stops the running coroutine.
 */
using UnityEngine;
using System.Collections;

public class OnClickRepeater : MonoBehaviour
{
    public const string ON_CLICK = "OnClick";
    public const string ON_PRESS = "OnPress";

    [SerializeField]
    private float m_delay;
    [SerializeField]
    private float m_click_rate;
    [SerializeField]
    private string m_message = ON_CLICK;

    private bool m_sending_press;

    public string Message
    {
        get { return m_message; }
        set { m_message = value; }
    }

    public float Delay
    {
        get { return m_delay; }
        set { m_delay = value; }
    }

    public float ClickRate
    {
        get { return m_click_rate; }
        set { m_click_rate = value; }
    }

    private void OnPress(bool is_pressed)
    {
        // When the repeated message is OnPress, SendMessage also reaches this component's own
        // OnPress. The flag makes that call return, so it does not restart the repeat.
        if (m_sending_press)
            return;
        StopAllCoroutines();
        if (is_pressed && gameObject.activeInHierarchy)
            StartCoroutine(repeat_coroutine());
    }

    private IEnumerator repeat_coroutine()
    {
        yield return new WaitForSeconds(m_delay);

        while (true)
        {
            if(m_message == ON_PRESS)
            {
                m_sending_press = true;
                // OnPress is sent with true to mimic a press still being held.
                SendMessage(ON_PRESS, true);
                m_sending_press = false;
            }
            else
            {
                SendMessage(m_message, SendMessageOptions.DontRequireReceiver);
            }
            yield return new WaitForSeconds(m_click_rate);
        }
    }
}

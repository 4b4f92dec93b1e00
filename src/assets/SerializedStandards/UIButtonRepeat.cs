/*
 * A button that, once held past m_delay_long_press seconds, calls OnClick repeatedly at
 * m_rate_repeat times per second until it is released or dragged.
 */
using System.Collections;
using UnityEngine;

public class UIButtonRepeat : UIButton
{
	[SerializeField]
	private float m_delay_long_press = 0.75f;
	[SerializeField]
	private float m_rate_repeat = 10f; // per second.

	private WaitForSeconds m_wait_long_press;
	private WaitForSeconds m_wait_repeat;

	private Coroutine m_coroutine_long_press;

	private void cancel_long_press()
	{
		if (m_coroutine_long_press != null)
		{
			StopCoroutine(m_coroutine_long_press);
			m_coroutine_long_press = null;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		cancel_long_press();
	}

	protected override void OnPress(bool is_pressed)
	{
		base.OnPress(is_pressed);

		if (is_pressed)
		{
			m_coroutine_long_press = StartCoroutine(long_press_coroutine());
		}
		else
		{
			cancel_long_press();
		}
	}

	private IEnumerator long_press_coroutine()
	{
		yield return m_wait_long_press;
		while (true)
		{
			OnClick();
			yield return m_wait_repeat;
		}
	}

	private void Awake()
	{
		m_wait_long_press = new WaitForSeconds(m_delay_long_press);
		// The waits are built once, so inspector changes made after Awake do not apply. A rate of
		// 10 gives 0.1 s between clicks.
		m_wait_repeat = new WaitForSeconds(1f / m_rate_repeat);
	}
}

/*
 * Crosshair marker base: activate shows it, restarts its scale tween if it has one and plays its
 * sound. With m_activate_on_enable set, enabling the object does this automatically.
 */
using UnityEngine;

public abstract class WidgetBoardTileCrosshair : ResourceBase {
	[SerializeField] private bool m_activate_on_enable = false;
	[SerializeField] private PlaySoundData m_sound;

	private TweenScale m_tween_scale;

	public void activate() {
		gameObject.SetActive(true);
		if(m_tween_scale != null) {
			m_tween_scale.ResetToBeginning();
			m_tween_scale.PlayForward();
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound);
	}

	void OnEnable() {
		if(m_activate_on_enable) {
			activate();
		}
	}

	void Awake() {
		m_tween_scale = GetComponent<TweenScale>();
	}
}

public class WidgetBoardTileCrosshairBuff : WidgetBoardTileCrosshair {	
}

public class WidgetBoardTileCrosshairEnemy : WidgetBoardTileCrosshair {	
}

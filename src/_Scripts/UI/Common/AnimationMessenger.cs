/*
 * send_message runs only the first listed delegate whose method name equals the given string and
 * ignores the rest. play_sound plays the configured sound at an index and does nothing for indices
 * that is_index_valid rejects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationMessenger : MonoBehaviour {
	public const string FUNCTION_NAME_SEND_MESSAGE = "send_message";

	#region Data
	public List<EventDelegate> m_messages = new List<EventDelegate>();
	[SerializeField] private PlaySoundData[] m_play_sounds;
	#endregion

	public void send_message(string message) {
		foreach (EventDelegate tick in m_messages) {
			if (string.Equals(tick.methodName, message)) {
				EventDelegate.Execute(tick);
				break;
			}
		}
	}

	public void play_sound(int index) {
		if (m_play_sounds.is_index_valid(index) == false) {
			return;
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sounds[index]);
	}
}

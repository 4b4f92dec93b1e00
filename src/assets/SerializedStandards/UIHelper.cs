/*
 * Static helpers for NGUI screens: checking UILocalize keys, playing and rewinding tweens,
 * animations and particle systems, converting sizes and positions between the UI and main cameras,
 * bulk setters for widgets, a counting text effect, and restoring button availability. The play
 * helpers return an end time in seconds, such as delay plus duration, so that callers like
 * TweenController can wait on it. Most array helpers skip null entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class UIHelper
{
	#region Localization

	public static List<GameObject> editor_validate_localization(GameObject game_object, bool log_result = true, bool use_component_context = true)
	{
		// Passing true includes inactive children.
		UILocalize[] labels = game_object.GetComponentsInChildren<UILocalize>(true);

		Dictionary<string, string[]> localization = Localization.dictionary;
		List<UILocalize> invalid_list = new List<UILocalize>();
		foreach (UILocalize label in labels)
		{
			if (localization.ContainsKey(label.key) == false)
			{
				invalid_list.Add(label);
				UnityEngine.Object context;
				if (use_component_context)
				{
					context = label;
				}
				else
				{
					context = game_object;
				}
			}
		}

		// Returns the objects holding labels whose key is missing from Localization.dictionary, or
		// null rather than an empty list when every key is present.
		if (invalid_list.Count > 0)
		{

			if (log_result)
			{
			}
			return invalid_list.Select<UILocalize, GameObject>(x => x.gameObject).ToList<GameObject>();
		}
		else
		{
			if (log_result)
			{
			}
			return null;
		}
	}

	#endregion

	#region Tweens

	public static float UIHeight
	{
		get
		{
			// Taken from the first UIRoot in UIRoot.list.
			return UIRoot.list[0].manualHeight;
		}
	}

	public static float UIWidth
	{
		get
		{
			return UIRoot.list[0].manualWidth;
		}
	}

	public static float play_tween(UITweener tween, bool forward = true, bool reset = true)
	{
		if (tween == null)
		{
			return 0f;
		}

		// Only forward plays are rewound first, so a forward play restarts from the beginning
		// while a reverse play runs from the tween's current state.
		if (reset && forward)
		{
			stop_tween_and_reset(tween);
		}

		if (forward)
		{
			tween.PlayForward();
		}
		else
		{
			tween.PlayReverse();
		}

		// Returns delay plus duration in whichever direction the tween plays.
		return tween.delay + tween.duration;
	}

	public static void play_tweens(GameObject[] game_objects, bool forward = true, bool reset = true)
	{
		if (game_objects == null || game_objects.Length == 0)
		{
			return;
		}

		for (int i = 0; i < game_objects.Length; i++)
		{
			play_tweens(game_objects[i], forward, reset);
		}
	}

	public static UITweener play_tweens(GameObject game_object, bool forward = true, bool reset = true)
	{
		if (game_object == null)
		{
			return null;
		}

		UITweener[] tweens = game_object.GetComponents<UITweener>();
		return play_tweens(tweens, forward, reset);
	}

	public static UITweener play_tweens(UITweener[] tweens, bool forward = true, bool reset = true)
	{
		if (tweens == null || tweens.Length == 0)
		{
			return null;
		}

		// master ends as the tween with the latest delay + duration; ties keep the earlier one,
		// and a null first entry gets replaced. Example: tweens ending at 0.2 + 0.5 and 0 + 1 give
		// the second one.
		UITweener master = tweens[0];
		int count = tweens.Length;
		for (int i = 0; i < count; ++i)
		{
			float end_time = play_tween(tweens[i], forward, reset);
			if (master == null || end_time > master.delay + master.duration)
			{
				master = tweens[i];
			}
		}
		return master;
	}

	public static float get_tween_duration(UITweener[] tweens)
	{
		if (tweens == null || tweens.Length == 0)
		{
			return 0;
		}

		// Makes the same choice as play_tweens without playing anything, skips nulls, and returns
		// 0 when no tween is set.
		UITweener master = tweens[0];
		int count = tweens.Length;
		for (int i = 0; i < count; ++i)
		{
			UITweener tween = tweens[i];
			if (tween == null)
			{
				continue;
			}

			if (master == null || tween.delay + tween.duration > master.delay + master.duration)
			{
				master = tween;
			}
		}
		if (master == null)
		{
			return 0;
		}
		return master.delay + master.duration;
	}

	public static void stop_tween_and_reset(UITweener tween, bool reset_to_end = false)
	{
		if (tween == null)
		{
			return;
		}
		stop_tween_and_reset_internal(tween, reset_to_end);
	}

	public static void stop_tweens_and_reset(UITweener[] tweens, bool reset_to_end = false)
	{
		if (tweens == null)
		{
			return;
		}

		for (int i = 0; i < tweens.Length; ++i)
		{
			stop_tween_and_reset(tweens[i], reset_to_end);
		}
	}

	private static void stop_tween_and_reset_internal(UITweener tween, bool reset_to_end = false)
	{
		// The tween is disabled before the rewind. reset_to_end samples factor 1 to show the end
		// state instead of the start.
		tween.enabled = false;

		if (reset_to_end)
		{
			tween.Sample(1f, false);
		}
		else
		{
			tween.ResetToBeginning();
		}
	}

	public static void reset_tween(UITweener tween, bool reset_to_end = false)
	{
		if (tween == null)
		{
			return;
		}
		if (reset_to_end)
		{
			tween.Sample(1f, false);
		}
		else
		{
			tween.ResetToBeginning();
		}
		// Gives the same poses as stop_tween_and_reset, but disables the tween after sampling
		// rather than before.
		tween.enabled = false;
	}

	public static void reset_tweens(UITweener[] tweens, bool reset_to_end = false)
	{
		if (tweens == null)
		{
			return;
		}

		int count = tweens.Length;
		for (int i = 0; i < count; ++i)
		{
			reset_tween(tweens[i], reset_to_end);
		}
	}

	public static bool is_any_tween_playing(UITweener[] tweens)
	{
		if (tweens == null)
		{
			return false;
		}

		int count = tweens.Length;
		for (int i = 0; i < count; ++i)
		{
			UITweener tween = tweens[i];
			if (tween == null)
			{
				continue;
			}

			// An enabled tween on an active object counts as playing.
			if (tween.enabled && tween.gameObject.activeInHierarchy)
			{
				return true;
			}
		}

		return false;
	}

	#endregion

	#region Animations

	public static float play_animation(Animation animation, AnimationClip clip = null)
	{
		if (animation == null)
		{
			return 0f;
		}

		NGUITools.SetActive(animation, true);
		animation.enabled = true;

		if (clip == null)
		{
			animation.Play();
			// Without a clip, the component's default clip plays and that clip's length is
			// returned.
			return animation.clip.length;
		}
		else
		{
			animation.Play(clip.name);
			return clip.length;
		}
	}

	public static float play_animations(Animation[] animations)
	{
		if (animations == null || animations.Length == 0)
		{
			return 0f;
		}

		float end_time = 0;
		int count = animations.Length;
		for (int i = 0; i < count; ++i)
		{
			Animation animation = animations[i];
			// The result is the longest clip length among the animations; null entries count as 0.
			end_time = Mathf.Max(end_time, play_animation(animation));
		}

		return end_time;
	}

	public static void reset(this Animation animation)
	{
		// Rewind, play, sample and stop leave the object posed at the clip's first frame and not
		// playing.
		animation.Rewind();
		animation.Play();
		animation.Sample();
		animation.Stop();
	}

	public static void reset(this Animation animation, string clip_name)
	{
		animation.Rewind(clip_name);
		animation.Play(clip_name);
		animation.Sample();
		animation.Stop();
	}

	#endregion

	#region Particles

	public static bool is_any_particle_playing(ParticleSystem[] particle_systems)
	{
		if (particle_systems == null)
		{
			return false;
		}

		int count = particle_systems.Length;
		for (int i = 0; i < count; ++i)
		{
			ParticleSystem particle_system = particle_systems[i];
			if (particle_system == null)
			{
				continue;
			}

			if (particle_system.isPlaying && particle_system.gameObject.activeInHierarchy)
			{
				return true;
			}
		}
		return false;
	}

	public static float play_particles(ParticleSystem[] particle_systems)
	{
		float end_time = 0f;

		int count = particle_systems.Length;
		for (int i = 0; i < count; ++i)
		{
			ParticleSystem particle_system = particle_systems[i];
			if (particle_system == null)
			{
				continue;
			}

			// Only systems whose object is active in the hierarchy are restarted and timed.
			if (particle_system.gameObject.activeInHierarchy)
			{
				particle_system.time = 0f;
				particle_system.Play();
				// The end time uses the constant start lifetime plus the start delay. Example: a
				// lifetime of 2 and a delay of 0.5 give 2.5, and the largest value across all
				// systems is returned.
				end_time = Mathf.Max(end_time, particle_system.main.startLifetime.constant + particle_system.main.startDelay.constant);
			}
		}

		return end_time;
	}

	public static void stop_particles(ParticleSystem[] particle_systems, bool clear)
	{
		int count = particle_systems.Length;
		for (int i = 0; i < count; ++i)
		{
			ParticleSystem particle_system = particle_systems[i];
			if (particle_system == null)
			{
				continue;
			}

			particle_system.Stop();
			if (clear)
			{
				// Clear removes live particles at once instead of letting them die out.
				particle_system.Clear();
			}
		}
	}

	#endregion

	#region Camera

	public static Vector2 ui_size(this Bounds bounds, int layer)
	{
		// Bounds on the UI layer are projected through the UI camera; anything else goes through
		// Main.Camera.
		Camera camera = layer == LayerDefinitions.UI ? UICamera.mainCamera : Main.Camera;

		Vector3 min = camera.WorldToScreenPoint(bounds.min);
		Vector3 max = camera.WorldToScreenPoint(bounds.max);
		Vector2 range = (Vector2)(max - min);
		// Converts screen pixels into UIRoot units. Example: manualHeight 720 on a screen 1440
		// pixels high scales a 200-pixel span to 100.
		range *= (float)UIRoot.list[0].manualHeight / (float)Screen.height;

		return range;
	}

	#endregion

	public static Vector2 local_center(this UISprite sprite)
	{
		Vector2 pivot = sprite.pivotOffset;
		// Offset from the pivot to the sprite centre. Example: a pivotOffset of (0, 0) on a 100 by
		// 50 sprite gives (50, 25), and a pivot of (0.5, 0.5) gives (0, 0).
		return new Vector2((0.5f - pivot.x) * sprite.width, (0.5f - pivot.y) * sprite.height);
	}

	public static Vector3 world_position(this Transform transform)
	{
		if (transform.gameObject.layer != LayerDefinitions.UI)
		{
			return transform.position;
		}

		// A UI object is projected to the screen with the UI camera and back into the world with
		// Main.Camera, which reuses the depth from the UI camera as its distance.
		Vector3 screen_point = UICamera.mainCamera.WorldToScreenPoint(transform.position);
		return Main.Camera.ScreenToWorldPoint(screen_point);
	}

	public static TweenRotation begin_rotation(GameObject obj, float duration, Vector3 from, Vector3 to)
	{
		TweenRotation tween = UITweener.Begin<TweenRotation>(obj, duration);
		tween.from = from;
		tween.to = to;

		// stop_tween_and_reset disables the tween and rewinds it to from. A zero or negative
		// duration then jumps straight to to and leaves the tween disabled.
		stop_tween_and_reset(tween);
		if (duration <= 0f)
		{
			tween.Sample(1f, true);
			tween.enabled = false;
		}

		return tween;
	}

	public static TweenRotation begin_rotation(Component comp, float duration, Vector3 from, Vector3 to)
	{
		return begin_rotation(comp.gameObject, duration, from, to);
	}

	#region Widget Utilties

	public static GameObject attach_widget(ResourceID resource_id, Transform parent)
	{
		if (resource_id == null || !resource_id.IsValid || parent == null)
		{
			return null;
		}

		GameHelper.destroy_children(parent);
		GameObject widget_object = ResourceManager.create(resource_id, parent, true);
		if (widget_object != null)
		{
			// Returns null for an invalid id or a missing parent. Otherwise it returns what
			// ResourceManager.create gave, given the parent's layer and activated when it is not
			// null.
			NGUITools.SetLayer(widget_object, parent.gameObject.layer);
			NGUITools.SetActive(widget_object, true);
		}
		return widget_object;
	}

	public static void set_sprite(this UISprite[] sprites, string sprite_name)
	{
		int count = sprites.Length;
		for (int i = 0; i < count; i++)
		{
			if (sprites[i] != null)
			{
				sprites[i].spriteName = sprite_name;
			}
		}
	}

	public static void set_sprite(this WidgetIcon2D[] icons, string sprite_name)
	{
		int count = icons.Length;
		for (int i = 0; i < count; i++)
		{
			if (icons[i] != null)
			{
				icons[i].change_sprite(sprite_name);
			}
		}
	}

	public static void set_text(this UILabel[] labels, string text)
	{
		if (text == null)
		{
			text = string.Empty;
		}

		for (int i = 0; i < labels.Length; i++)
		{
			if (labels[i] != null)
			{
				labels[i].text = text;
			}
		}
	}

	public static void set_text(this UILabel[] labels, string text, Color color)
	{
		if (text == null)
		{
			text = string.Empty;
		}

		for (int i = 0; i < labels.Length; i++)
		{
			if (labels[i] != null)
			{
				labels[i].text = text;
				labels[i].color = color;
			}
		}
	}

	public static void set_alpha(this UIWidget[] widgets, float alpha)
	{
		int count = widgets.Length;
		for (int i = 0; i < count; i++)
		{
			if (widgets[i] != null)
			{
				widgets[i].alpha = alpha;
			}
		}
	}

	public static void set_available(this IList<UIButton> list, bool value)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			// Unlike the array setters above, entries here are not null-checked.
			list[i].IsAvailable = value;
		}
	}

	public static void reparent(this Component component, Transform parent, bool reset_locals = false)
	{
		component.transform.parent = parent;
		if (reset_locals)
		{
			component.transform.reset_locals();
		}

		UIWidget[] widgets = component.GetComponentsInChildren<UIWidget>();
		int count = widgets.Length;
		for (int i = 0; i < count; ++i)
		{
			// Each child widget is told that its parent changed, after the optional local reset.
			widgets[i].ParentHasChanged();
		}
	}

	public static void incrememnt_text(UILabel label, double current, double target, string formated_string = null, float frame_delta = 0.1f, Action callback = null)
	{
		// Returns early for an inactive label, as Unity cannot start a coroutine on an inactive
		// object. StopAllCoroutines cancels any count already running on the label, along with
		// every other coroutine it runs.
		if (!label.gameObject.activeInHierarchy)
		{
			return;
		}

		label.StopAllCoroutines();
		label.StartCoroutine(incrememnt_text_coroutine(label, current, target, formated_string, frame_delta, callback));
	}

	public static IEnumerator incrememnt_text_coroutine(UILabel label, double current, double target, string formated_string = null, float frame_delta = 0.1f, Action callback = null)
	{
		double sign_of_delta = Math.Sign(target - current);
		while (current != target)
		{
			yield return UIManager.WAIT_FOR_UI_REFRESH;
			double delta = target - current;
			// Snaps to target once the remaining gap changes sign (an overshoot) or is within
			// 0.01.
			if (Math.Sign(delta) != sign_of_delta || Math.Abs(delta) <= 0.01)
			{
				current = target;
			}
			else
			{
				// Each step moves a share of the remaining gap, so the count slows near the
				// target. Example: going from 0 toward 100 with frame_delta 0.1 and deltaTime 0.02
				// moves current to 0.2.
				current = current + (delta * frame_delta * Time.deltaTime);
			}

			if (string.IsNullOrEmpty(formated_string))
			{
				label.text = StringDefinitions.double_to_string(current, 2);
			}
			else
			{
				// The formatted value fills placeholder {0} of formated_string.
				label.text = string.Format(formated_string, StringDefinitions.double_to_string(current, 2));
			}
		}

		// If current already equals target, the label is left unchanged and the callback runs at
		// once.
		if (callback != null)
		{
			callback();
		}
	}

	public static void restore_buttons(Component parent)
	{
		if (parent == null)
		{
			return;
		}
		restore_buttons(parent.gameObject);
	}

	public static void restore_buttons(GameObject parent)
	{
		if (parent == null)
		{
			return;
		}

		// Without the includeInactive argument, only buttons on active objects are found.
		UIButton[] buttons = parent.GetComponentsInChildren<UIButton>();
		int button_count = buttons.Length;
		for (int i = 0; i < button_count; i++)
		{
			restore_button(buttons[i]);
		}
	}

	public static void restore_button(UIButton button)
	{
		if (button == null)
		{
			return;
		}

		// A saved WasAvailable is restored only while DisableRequests is set; otherwise the button
		// becomes available. DisableRequests is cleared in both cases.
		if (button.DisableRequests != null && button.WasAvailable.HasValue)
		{
			button.IsAvailable = button.WasAvailable.Value;
		}
		else
		{
			button.IsAvailable = true;
		}
		button.DisableRequests = null;
	}

	#endregion
}

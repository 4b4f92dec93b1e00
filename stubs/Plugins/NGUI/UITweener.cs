// Stand-in for NGUI's UITweener: the base of the tweens. A tween advances its factor over simulated time (after its delay, duration seconds
// from 0 to 1, or back when played in reverse), eases it through its method and curve, and hands it to OnUpdate; a Once tween that ends
// samples its end, turns itself off and runs onFinished (with UITweener.current set). Loop restarts, PingPong turns around.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	const float PI = 3.14159265f;

	/// <summary>The tween whose onFinished is running.</summary>
	public static UITweener current;

	[HideInInspector] public Method method = Method.Linear;
	[HideInInspector] public Style style = Style.Once;
	[HideInInspector] public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	[HideInInspector] public bool ignoreTimeScale = true;
	[HideInInspector] public float delay = 0f;
	[HideInInspector] public float duration = 1f;
	[HideInInspector] public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] bool mStarted = false;
	[System.NonSerialized] float mStartTime = 0f;
	[System.NonSerialized] float mDuration = 0f;
	[System.NonSerialized] float mAmountPerDelta = 1000f;
	[System.NonSerialized] float mFactor = 0f;

	/// <summary>Factor change per second: 1/duration, negative while playing in reverse.</summary>
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>How far the tween is, 0 (from) to 1 (to).</summary>
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	protected virtual void Start()
	{
		DoUpdate();
	}

	void Update()
	{
		DoUpdate();
	}

	void OnDisable()
	{
		mStarted = false;
	}

	protected void DoUpdate()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime)
			return;
		mFactor += duration == 0f ? 1f : amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f)
				mFactor -= Mathf.FloorToInt(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.FloorToInt(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.FloorToInt(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}
		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current != this)
			{
				UITweener before = current;
				current = this;
				EventDelegate.Execute(onFinished);
				current = before;
			}
		}
		else
			Sample(mFactor, false);
	}

	/// <summary>Applies the tween at that factor, eased by the method and the curve.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		if (method == Method.EaseIn)
			val = 1f - Mathf.Sin(0.5f * PI * (1f - val));
		else if (method == Method.EaseOut)
			val = Mathf.Sin(0.5f * PI * val);
		else if (method == Method.EaseInOut)
			val = val - Mathf.Sin(val * PI * 2f) / (PI * 2f);
		else if (method == Method.BounceIn)
			val = BounceLogic(val);
		else if (method == Method.BounceOut)
			val = 1f - BounceLogic(1f - val);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	static float BounceLogic(float val)
	{
		if (val < 0.363636f) return 7.5685f * val * val;
		if (val < 0.727272f) { val -= 0.545454f; return 7.5625f * val * val + 0.75f; }
		if (val < 0.909090f) { val -= 0.818181f; return 7.5625f * val * val + 0.9375f; }
		val -= 0.9545454f;
		return 7.5625f * val * val + 0.984375f;
	}

	/// <summary>Plays forward (from toward to) or in reverse, from the current factor.</summary>
	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		DoUpdate();
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// <summary>Back to the beginning of the current direction (factor 0 forward, 1 in reverse), applied at once.</summary>
	public virtual void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Applies the tweened value for the eased factor.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }

	/// <summary>The object's tween of type T (added when missing), set to play Once over duration from now.</summary>
	public static T Begin<T>(GameObject go, float duration, float delay = 0f) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.duration = duration;
		comp.mDuration = duration;
		comp.delay = delay;
		comp.mAmountPerDelta = duration > 0f ? Mathf.Abs(1f / duration) : 1000f;
		comp.style = Style.Once;
		comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}
}

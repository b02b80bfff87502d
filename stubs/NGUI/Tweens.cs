// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenRotation, TweenScale): a tween runs on the stand-in
// clock from Begin, ResetToBeginning or its first Update and, after its delay, moves linearly from 'from' to 'to'
// over its duration (through animationCurve when one is set; method and style are only held); at the end it holds
// 'to' and disables itself. A tween of zero duration applies its end value at once.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, PingPong }

	public Method method;
	public Style style;
	public AnimationCurve animationCurve;
	public float delay;
	public float duration = 1f;

	bool mStarted;
	float mStart;

	public void ResetToBeginning()
	{
		mStarted = true;
		mStart = Time.time;
		Sample(0f);
	}

	// Runs before the frame's coroutines, so a tween ends in the frame a WaitForSeconds of delay + duration resumes
	// (half a frame of slack against rounding).
	void Update()
	{
		if (!mStarted)
		{
			mStarted = true;
			mStart = Time.time;
		}
		float t = duration > 0f ? (Time.time + Time.deltaTime * 0.5f - mStart - delay) / duration : 1f;
		if (t < 0f) return;
		if (t >= 1f)
		{
			Sample(1f);
			enabled = false;
			return;
		}
		Sample(t);
	}

	void Sample(float t)
	{
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(t) : t);
	}

	protected abstract void OnUpdate(float factor);

	protected static T Get<T>(GameObject go) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		return tween != null ? tween : go.AddComponent<T>();
	}

	protected void Run(float duration)
	{
		this.duration = duration;
		mStarted = true;
		mStart = Time.time;
		enabled = true;
		if (duration <= 0f) Update();
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;

	protected override void OnUpdate(float factor)
	{
		Vector3 value = Vector3.Lerp(from, to, factor);
		if (worldSpace) transform.position = value;
		else transform.localPosition = value;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Get<TweenPosition>(go);
		tween.from = tween.worldSpace ? go.transform.position : go.transform.localPosition;
		tween.to = pos;
		tween.Run(duration);
		return tween;
	}
}

public class TweenRotation : UITweener
{
	public Quaternion from;
	public Quaternion to;

	protected override void OnUpdate(float factor)
	{
		transform.localRotation = Quaternion.Slerp(from, to, factor);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation tween = Get<TweenRotation>(go);
		tween.from = go.transform.localRotation;
		tween.to = rot;
		tween.Run(duration);
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Get<TweenScale>(go);
		tween.from = go.transform.localScale;
		tween.to = scale;
		tween.Run(duration);
		return tween;
	}
}

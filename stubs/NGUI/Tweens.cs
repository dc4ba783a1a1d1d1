// Stand-in for the NGUI toolkit (global namespace): the tweens (UITweener and its Tween* kinds), UIPlayTween, SpringPosition and
// EventDelegate, the finished callback the inspector wires. Tweens run on the engine's frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>A method on a component, called by name when a tween finishes.</summary>
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	internal static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray())
			((Action)Delegate.CreateDelegate(typeof(Action), d.target, d.methodName))();
	}
}

/// <summary>
/// Runs a value from its start (factor 0) to its end (factor 1) over duration seconds while enabled, shaped by
/// animationCurve when set; at the end it disables itself and calls onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public AnimationCurve animationCurve;
	public float duration = 1f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor;
	int mDirection = 1;
	/// <summary>Whether the last play ran to its end (not stopped on the way).</summary>
	internal bool mFinished;

	/// <summary>Runs towards the end, or back towards the start.</summary>
	public void Play(bool forward = true)
	{
		mDirection = forward ? 1 : -1;
		mFinished = false;
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	/// <summary>Goes back to where the current direction starts.</summary>
	public void ResetToBeginning()
	{
		Sample(mDirection > 0 ? 0f : 1f, false);
	}

	/// <summary>Applies the value at factor (0 start, 1 end) to the target.</summary>
	public void Sample(float factor, bool isFinished)
	{
		mFactor = factor;
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor);
	}

	protected abstract void OnUpdate(float factor);

	void Update()
	{
		float factor = mFactor + mDirection * (duration > 0f ? Time.deltaTime / duration : 1f);
		bool finished = mDirection > 0 ? factor >= 1f : factor <= 0f;
		if (finished)
			factor = mDirection > 0 ? 1f : 0f;
		Sample(factor, finished);
		if (finished)
		{
			enabled = false;
			mFinished = true;
			EventDelegate.Execute(onFinished);
		}
	}

	protected static Vector3 Lerp(Vector3 from, Vector3 to, float factor) { return from + (to - from) * factor; }
}

/// <summary>Moves its object's local position.</summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor) { transform.localPosition = Lerp(from, to, factor); }
}

/// <summary>Scales its object.</summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor) { transform.localScale = Lerp(from, to, factor); }
}

/// <summary>Fades the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect != null)
			rect.alpha = from + (to - from) * factor;
	}
}

/// <summary>Tints the widget on its object.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			widget.color = Color.Lerp(from, to, factor);
	}
}

/// <summary>Moves, turns and scales its object from one transform's placement to another's.</summary>
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	protected override void OnUpdate(float factor)
	{
		transform.position = Lerp(from.position, to.position, factor);
		transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
		transform.localScale = Lerp(from.localScale, to.localScale, factor);
	}
}

/// <summary>Zooms the camera on its object.</summary>
public class TweenOrthoSize : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor) { GetComponent<Camera>().orthographicSize = from + (to - from) * factor; }
}

/// <summary>
/// Plays the tweens of tweenGroup on tweenTarget (its own object when none; with the children's when includeChildren)
/// when its object is clicked, and calls onFinished once they have all run to their end (on the next frame when there are none).
/// </summary>
public class UIPlayTween : MonoBehaviour
{
	public enum Direction { Reverse = -1, Forward = 1 }

	public GameObject tweenTarget;
	public int tweenGroup;
	public Direction playDirection = Direction.Forward;
	public bool includeChildren;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	/// <summary>Scene settings: an inactive target is activated before it plays (else it does not play), and deactivated
	/// once a play in that direction has ended.</summary>
	public AnimationOrTween.EnableCondition ifDisabledOnPlay = AnimationOrTween.EnableCondition.DoNothing;
	public AnimationOrTween.DisableCondition disableWhenFinished = AnimationOrTween.DisableCondition.DoNotDisable;
	UITweener[] mPlaying;

	void OnClick()
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		if (!enabled || (!go.activeSelf && ifDisabledOnPlay != AnimationOrTween.EnableCondition.EnableThenPlay))
			return;
		go.SetActive(true);
		mPlaying = Tweens();
		foreach (UITweener tween in mPlaying)
			tween.Play(playDirection == Direction.Forward);
	}

	void Update()
	{
		if (mPlaying == null || !mPlaying.All(t => t.mFinished))
			return;
		mPlaying = null;
		if ((int)disableWhenFinished == (int)playDirection)
			(tweenTarget != null ? tweenTarget : gameObject).SetActive(false);
		EventDelegate.Execute(onFinished);
	}

	/// <summary>Plays as a click on its object would.</summary>
	public void SendClick() { OnClick(); }

	/// <summary>Stops the tweens where they are; onFinished is not called.</summary>
	public void DisableTweens()
	{
		foreach (UITweener tween in Tweens())
			tween.enabled = false;
		mPlaying = null;
	}

	public void ResetTweens()
	{
		foreach (UITweener tween in Tweens())
			tween.ResetToBeginning();
	}

	/// <summary>Shows the tweens as a finished play leaves them, without calling the finished callbacks.</summary>
	public void JumpAllTweensToEnd()
	{
		foreach (UITweener tween in Tweens())
		{
			tween.Sample(playDirection == Direction.Forward ? 1f : 0f, true);
			tween.enabled = false;
		}
		mPlaying = null;
	}

	UITweener[] Tweens()
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		return tweens.Where(t => t.tweenGroup == tweenGroup).ToArray();
	}
}

/// <summary>Pulls its object to a target position (local, or world when worldSpace) a little more each frame, then stops.</summary>
public class SpringPosition : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;
	public bool worldSpace;

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null)
			sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 current = worldSpace ? transform.position : transform.localPosition;
		current = Vector3.Lerp(current, target, 1f - (float)Math.Exp(-strength * RealTime.deltaTime));
		bool arrived = (current - target).sqrMagnitude < 1E-06f;
		if (arrived)
			current = target;
		if (worldSpace)
			transform.position = current;
		else
			transform.localPosition = current;
		if (arrived)
			enabled = false;
	}
}

namespace AnimationOrTween
{
	public enum EnableCondition { DoNothing = 0, EnableThenPlay, IgnoreDisabledState }
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

// Stand-in for the EZ GUI library's EZAnimation and FadeText: a text colour fade that ends at its
// target colour after its delay and duration (no per-frame rendering).
using System.Collections;
using UnityEngine;

public class EZAnimation
{
	public enum ANIM_MODE { To, From }
	public enum EASING_TYPE { Linear }

	public delegate float Interpolator(float time, float start, float delta, float duration);
	public delegate void CompletionDelegate(EZAnimation anim);

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		return (t, start, delta, duration) => duration > 0f ? start + delta * t / duration : start + delta;
	}
}

public class FadeText : EZAnimation
{
	public static FadeText Do(SpriteText text, ANIM_MODE mode, Color color, Interpolator interp, float duration, float delay, CompletionDelegate startDelegate, CompletionDelegate endDelegate)
	{
		FadeText anim = new FadeText();
		text.StartCoroutine(anim.Run(text, mode, color, duration, delay, startDelegate, endDelegate));
		return anim;
	}

	IEnumerator Run(SpriteText text, ANIM_MODE mode, Color color, float duration, float delay, CompletionDelegate startDelegate, CompletionDelegate endDelegate)
	{
		if (delay > 0f) yield return new WaitForSeconds(delay);
		Color end = mode == ANIM_MODE.From ? text.Color : color;
		if (mode == ANIM_MODE.From) text.Color = color;
		if (startDelegate != null) startDelegate(this);
		if (duration > 0f) yield return new WaitForSeconds(duration);
		if (text == null) yield break;
		text.Color = end;
		if (endDelegate != null) endDelegate(this);
	}
}

// Stand-in for EZ GUI's animation system (EZAnimation, EZAnimator, AnimatePosition, AnimateScale, AnimateScreenPosition, FadeText, FadeAudio): an animation calls its start delegate at once and, on the next frame, sets the end value (through the given interpolator) and calls its completion delegate. EZAnimator also runs the other EZ GUI stand-ins' next-frame work.
using System.Collections.Generic;
using UnityEngine;

public class EZAnimation
{
	public enum ANIM_MODE
	{
		FromTo,
		To,
		By
	}

	public enum EASING_TYPE
	{
		Default,
		Linear,
		InQuadratic,
		OutQuadratic,
		InOutQuadratic,
		OutInQuadratic,
		InCubic,
		OutCubic,
		InOutCubic,
		InSinusoidal,
		OutSinusoidal,
		InOutSinusoidal
	}

	public delegate float Interpolator(float time, float start, float delta, float duration);
	public delegate void CompletionDelegate(EZAnimation anim);

	protected object subject;
	protected ANIM_MODE mode;
	protected Interpolator interpolator;
	protected float duration;
	/// <summary>
	/// This stub stores the delay but never reads it, so the end value is set on the frame after
	/// Begin whatever the delay. EZ GUI waits out the delay before the animation starts.
	/// </summary>
	protected float delay;
	protected CompletionDelegate startDel;
	protected CompletionDelegate completedDel;
	protected bool running;

	public bool Running
	{
		get { return running; }
	}

	public object GetSubject()
	{
		return subject;
	}

	public float GetDuration()
	{
		return duration;
	}

	public static float linear(float time, float start, float delta, float duration)
	{
		return delta * time / duration + start;
	}

	public static float quadraticIn(float time, float start, float delta, float duration)
	{
		time /= duration;
		return delta * time * time + start;
	}

	public static float quadraticOut(float time, float start, float delta, float duration)
	{
		time /= duration;
		return -delta * time * (time - 2f) + start;
	}

	public static float quadraticInOut(float time, float start, float delta, float duration)
	{
		time /= duration * 0.5f;
		if (time < 1f)
			return delta * 0.5f * time * time + start;
		time -= 1f;
		return -delta * 0.5f * (time * (time - 2f) - 1f) + start;
	}

	public static float quadraticOutIn(float time, float start, float delta, float duration)
	{
		if (time < duration * 0.5f)
			return quadraticOut(time * 2f, start, delta * 0.5f, duration);
		return quadraticIn(time * 2f - duration, start + delta * 0.5f, delta * 0.5f, duration);
	}

	public static float cubicIn(float time, float start, float delta, float duration)
	{
		time /= duration;
		return delta * time * time * time + start;
	}

	public static float cubicOut(float time, float start, float delta, float duration)
	{
		time = time / duration - 1f;
		return delta * (time * time * time + 1f) + start;
	}

	public static float cubicInOut(float time, float start, float delta, float duration)
	{
		time /= duration * 0.5f;
		if (time < 1f)
			return delta * 0.5f * time * time * time + start;
		time -= 2f;
		return delta * 0.5f * (time * time * time + 2f) + start;
	}

	public static float sinusIn(float time, float start, float delta, float duration)
	{
		return -delta * (float)System.Math.Cos(time / duration * (Mathf.PI * 0.5f)) + delta + start;
	}

	public static float sinusOut(float time, float start, float delta, float duration)
	{
		return delta * (float)System.Math.Sin(time / duration * (Mathf.PI * 0.5f)) + start;
	}

	public static float sinusInOut(float time, float start, float delta, float duration)
	{
		return -delta * 0.5f * ((float)System.Math.Cos(Mathf.PI * time / duration) - 1f) + start;
	}

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
			case EASING_TYPE.InQuadratic: return quadraticIn;
			case EASING_TYPE.OutQuadratic: return quadraticOut;
			case EASING_TYPE.InOutQuadratic: return quadraticInOut;
			case EASING_TYPE.OutInQuadratic: return quadraticOutIn;
			case EASING_TYPE.InCubic: return cubicIn;
			case EASING_TYPE.OutCubic: return cubicOut;
			case EASING_TYPE.InOutCubic: return cubicInOut;
			case EASING_TYPE.InSinusoidal: return sinusIn;
			case EASING_TYPE.OutSinusoidal: return sinusOut;
			case EASING_TYPE.InOutSinusoidal: return sinusInOut;
			default: return linear;
		}
	}

	protected float Interp(float start, float delta)
	{
		if (duration <= 0f || interpolator == null)
			return start + delta;
		// Calls the interpolator only at time equal to duration, so the subject goes straight to
		// its end value. EZ GUI instead steps the interpolator over the duration and moves the
		// subject each frame.
		return interpolator(duration, start, delta, duration);
	}

	protected Vector3 Interp(Vector3 start, Vector3 delta)
	{
		return new Vector3(Interp(start.x, delta.x), Interp(start.y, delta.y), Interp(start.z, delta.z));
	}

	protected Color Interp(Color start, Color delta)
	{
		return new Color(Interp(start.r, delta.r), Interp(start.g, delta.g), Interp(start.b, delta.b), Interp(start.a, delta.a));
	}

	protected void Begin(object sub, ANIM_MODE m, Interpolator interp, float dur, float del, CompletionDelegate startDelegate, CompletionDelegate endDelegate)
	{
		subject = sub;
		mode = m;
		interpolator = interp;
		duration = dur;
		delay = del;
		startDel = startDelegate;
		completedDel = endDelegate;
		running = true;
		EZAnimator.instance.AddAnimation(this);
		if (startDel != null)
			startDel(this);
	}

	// Called by EZAnimator on the next frame.
	internal void Finish()
	{
		if (!running)
			return;
		running = false;
		Object unitySubject = subject as Object;
		if (subject == null || ((object)unitySubject != null && unitySubject == null))
			return;
		ApplyEnd();
		if (completedDel != null)
			completedDel(this);
	}

	protected virtual void ApplyEnd()
	{
	}

	public void Stop()
	{
		running = false;
	}

	public void End()
	{
		Finish();
	}
}

public class AnimatePosition : EZAnimation
{
	protected Vector3 start;
	protected Vector3 dest;

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimatePosition a = new AnimatePosition();
		a.dest = dest;
		a.Begin(sub, mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void ApplyEnd()
	{
		Transform t = ((GameObject)subject).transform;
		start = t.localPosition;
		Vector3 target = mode == ANIM_MODE.By ? start + dest : dest;
		t.localPosition = Interp(start, target - start);
	}
}

public class AnimateScale : EZAnimation
{
	protected Vector3 start;
	protected Vector3 dest;

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimateScale a = new AnimateScale();
		a.dest = dest;
		a.Begin(sub, mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void ApplyEnd()
	{
		Transform t = ((GameObject)subject).transform;
		start = t.localScale;
		Vector3 target = mode == ANIM_MODE.By ? Vector3.Scale(start, dest) : dest;
		t.localScale = Interp(start, target - start);
	}
}

public class AnimateScreenPosition : EZAnimation
{
	protected Vector3 start;
	protected Vector3 dest;

	public static AnimateScreenPosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimateScreenPosition a = new AnimateScreenPosition();
		a.dest = dest;
		a.Begin(sub, mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void ApplyEnd()
	{
		EZScreenPlacement sp = ((GameObject)subject).GetComponent<EZScreenPlacement>();
		if (sp == null)
			return;
		start = sp.screenPos;
		Vector3 target = mode == ANIM_MODE.By ? start + dest : dest;
		sp.PositionOnScreen(Interp(start, target - start));
	}
}

public class FadeText : EZAnimation
{
	protected Color start;
	protected Color dest;

	public static FadeText Do(SpriteText sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		FadeText a = new FadeText();
		a.dest = dest;
		a.Begin(sub, mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void ApplyEnd()
	{
		SpriteText text = (SpriteText)subject;
		start = text.Color;
		Color target = mode == ANIM_MODE.By ? start + dest : dest;
		text.SetColor(Interp(start, target - start));
	}
}

public class FadeAudio : EZAnimation
{
	protected float start;
	protected float dest;

	public static FadeAudio Do(AudioSource sub, ANIM_MODE mode, float dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		FadeAudio a = new FadeAudio();
		a.dest = dest;
		a.Begin(sub, mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void ApplyEnd()
	{
		AudioSource source = (AudioSource)subject;
		start = source.volume;
		float target = mode == ANIM_MODE.By ? start + dest : dest;
		source.volume = Interp(start, target - start);
	}
}

public class EZAnimator : MonoBehaviour
{
	private class Pending
	{
		public int frame;
		public object owner;
		public System.Action action;
		public EZAnimation anim;
	}

	private static EZAnimator s_instance;
	private List<Pending> m_pending = new List<Pending>();

	public static EZAnimator instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("EZAnimator");
				Object.DontDestroyOnLoad(go);
				s_instance = go.AddComponent<EZAnimator>();
			}
			return s_instance;
		}
	}

	// Work for the next frame; skipped if the owner (a Unity object) is destroyed by then.
	public void Later(object owner, System.Action action)
	{
		Pending p = new Pending();
		p.frame = Time.frameCount;
		p.owner = owner;
		p.action = action;
		m_pending.Add(p);
	}

	public void AddAnimation(EZAnimation anim)
	{
		Pending p = new Pending();
		p.frame = Time.frameCount;
		p.owner = anim.GetSubject();
		p.anim = anim;
		p.action = anim.Finish;
		m_pending.Add(p);
	}

	public void Stop(object subject)
	{
		foreach (Pending p in m_pending)
			if (p.anim != null && Equals(p.anim.GetSubject(), subject))
				p.anim.Stop();
	}

	public void Stop(GameObject subject)
	{
		Stop((object)subject);
	}

	private void Update()
	{
		Run(false);
	}

	// Runs the pending work: that of earlier frames, or all of it (for the host and tests).
	public void Run(bool all)
	{
		int now = Time.frameCount;
		List<Pending> due = new List<Pending>();
		List<Pending> keep = new List<Pending>();
		foreach (Pending p in m_pending)
		{
			if (all || p.frame < now)
				due.Add(p);
			else
				keep.Add(p);
		}
		m_pending = keep;
		foreach (Pending p in due)
		{
			Object unityOwner = p.owner as Object;
			if ((object)unityOwner != null && unityOwner == null)
				continue;
			p.action();
		}
	}

	public static void CompletePending()
	{
		if (s_instance != null)
			s_instance.Run(true);
	}
}

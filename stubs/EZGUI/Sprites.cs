// Stand-in for the EZ GUI library's sprites (SpriteRoot, SimpleSprite, SpriteBase, AutoSpriteBase,
// PackedSprite and their UVAnimation): size, colour, hidden flag and frame animation as state only.
using System;
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public float width;
	public float height;
	public Color Color = Color.white;
	public Camera renderCamera;
	protected bool m_hidden;

	public virtual void Start() { }

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public void SetColor(Color c) { Color = c; }

	public virtual void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }
}

public class SimpleSprite : SpriteRoot
{
	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions, Material material)
	{
		SetSize(w, h);
		if (renderer != null) renderer.material = material;
	}
}

// One named animation of a sprite: frameCount frames shown at framerate per second, played
// loopCycles more times after the first (-1: forever).
[Serializable]
public class UVAnimation
{
	public string name = "";
	public int frameCount = 1;
	public float framerate = 15f;
	public int loopCycles;

	public float GetDuration()
	{
		if (loopCycles < 0) return -1f;
		return frameCount / framerate * (loopCycles + 1);
	}
}

public class SpriteBase : SpriteRoot
{
	public delegate void AnimCompleteDelegate(SpriteBase sprite);
}

public class AutoSpriteBase : SpriteBase
{
	public UVAnimation[] animations = new UVAnimation[0];

	UVAnimation m_anim;
	int m_frame;
	int m_loops;
	float m_timer;
	float m_lastTime;
	bool m_animating;
	AnimCompleteDelegate m_animComplete;

	public UVAnimation GetAnim(string name)
	{
		foreach (UVAnimation a in animations)
			if (a != null && a.name == name) return a;
		return null;
	}

	public void PlayAnim(string name) { Play(GetAnim(name), 0); }

	public void PlayAnim(string name, int frame) { Play(GetAnim(name), frame); }

	public void PlayAnim(int index) { PlayAnim(index, 0); }

	public void PlayAnim(int index, int frame)
	{
		Play(index >= 0 && index < animations.Length ? animations[index] : null, frame);
	}

	// Plays the animation unless it is the one already playing.
	public void DoAnim(string name)
	{
		if (!m_animating || m_anim == null || m_anim.name != name) PlayAnim(name);
	}

	public void PauseAnim() { m_animating = false; }

	public bool IsAnimating() { return m_animating; }

	public bool IsPlayingAnim(string name) { return m_animating && m_anim.name == name; }

	public void SetAnimCompleteDelegate(AnimCompleteDelegate del) { m_animComplete = del; }

	void Play(UVAnimation anim, int frame)
	{
		if (anim == null) return;
		m_anim = anim;
		m_frame = Mathf.Clamp(frame, 0, Mathf.Max(anim.frameCount - 1, 0));
		m_loops = 0;
		m_timer = 0f;
		m_lastTime = Time.realtimeSinceStartup;
		m_animating = anim.framerate > 0f;
	}

	// Sprite animations run on real time, as the library's do, so a paused game still animates its UI.
	protected virtual void Update()
	{
		if (!m_animating) return;
		float now = Time.realtimeSinceStartup;
		m_timer += Mathf.Max(0f, now - m_lastTime);
		m_lastTime = now;
		float frameTime = 1f / m_anim.framerate;
		while (m_animating && m_timer >= frameTime)
		{
			m_timer -= frameTime;
			if (++m_frame < m_anim.frameCount) continue;
			if (m_anim.loopCycles < 0 || m_loops < m_anim.loopCycles)
			{
				m_loops++;
				m_frame = 0;
				continue;
			}
			m_frame = m_anim.frameCount - 1;
			m_animating = false;
			if (m_animComplete != null) m_animComplete(this);
		}
	}
}

public class PackedSprite : AutoSpriteBase
{
}

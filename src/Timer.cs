/*
 * One-shot countdown on its own new GameObject: Update subtracts the frame time and, on reaching
 * zero or less, calls the delegate and destroys the object. A timer that starts at zero or less
 * never fires.
 */
using System;
using UnityEngine;

public class Timer : MonoBehaviour
{
	public delegate void TimerCallbackType();

	private float m_timer;

	private Timer.TimerCallbackType m_delegate;

	public static Timer CreateTimer(Timer.TimerCallbackType del, float timeInSeconds)
	{
		GameObject gameObject = new GameObject();
		Timer timer = gameObject.AddComponent<Timer>();
		timer.m_timer = timeInSeconds;
		timer.m_delegate = del;
		return timer;
	}

	public float GetTimeLeft()
	{
		return this.m_timer;
	}

	public void AddToTimer(float secondsToAdd)
	{
		this.m_timer += secondsToAdd;
	}

	private void Update()
	{
		if (this.m_timer > 0f)
		{
			this.m_timer -= Time.deltaTime;
			if (this.m_timer <= 0f)
			{
				this.m_delegate();
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}

/*
 * Lets input code ask whether a screen position falls inside any on-screen rectangle registered as
 * blocking. Each instance adds itself to a shared static list in Start and removes itself in
 * OnDestroy, and CheckUIBlockers walks that list, testing only enabled and active instances. Each
 * instance projects the four corners of its world-space blocking area through a camera and caches
 * the screen-space bounding rect. It recomputes that rect only when its transform's position,
 * rotation or lossy scale changes, or when forced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameInputUIBlocker : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances; an instance is only tested once its Start has run and added it
	/// here.
	/// </summary>
	protected static List<GameInputUIBlocker> ms_uiBlockers = new List<GameInputUIBlocker>();

	/// <summary>
	/// Width and height in local units, before scaling by lossyScale; the corners sit half of each
	/// on either side of the transform's position.
	/// </summary>
	public Vector2 m_blockingArea;

	public Camera m_camera;

	/// <summary>
	/// These cached transform values let CalcPoints skip reprojection when nothing has moved.
	/// </summary>
	private Vector3 m_cachedPos;

	private Quaternion m_cachedRot;

	private Vector3 m_cachedScale;

	private Rect m_cachedRect;

	private Vector3[] m_points = new Vector3[4];

	/// <summary>
	/// Returns true on the first blocker whose rect contains pt; pt is in screen pixels, the same
	/// space that WorldToScreenPoint produces. Destroyed entries compare equal to null through
	/// Unity's overloaded == and are skipped.
	/// </summary>
	public static bool CheckUIBlockers(Vector3 pt)
	{
		foreach (GameInputUIBlocker current in GameInputUIBlocker.ms_uiBlockers)
		{
			if (!(current == null) && current.enabled && current.gameObject.active && current.IsUIPointInBlocker(pt))
			{
				return true;
			}
		}
		return false;
	}

	private void Start()
	{
		this.CalcPoints(true);
		GameInputUIBlocker.ms_uiBlockers.Add(this);
	}

	private void OnDestroy()
	{
		GameInputUIBlocker.ms_uiBlockers.Remove(this);
	}

	/// <summary>
	/// Forces a recompute because the old rect was projected through the previous camera.
	/// </summary>
	public void SetCamera(Camera cam)
	{
		this.m_camera = cam;
		this.CalcPoints(true);
	}

	/// <summary>
	/// Camera fallback order is the assigned camera, then the UI manager's ray camera, then the
	/// main camera; with none the cached rect is left unchanged. Example: area (2,1), unit scale,
	/// no rotation, position at the origin gives the corners (-1,0.5), (-1,-0.5), (1,-0.5) and
	/// (1,0.5).
	/// </summary>
	private void CalcPoints(bool bForce)
	{
		if (this.m_camera == null && UIManager.instance != null)
		{
			this.m_camera = UIManager.instance.rayCamera;
		}
		if (this.m_camera == null)
		{
			this.m_camera = Camera.mainCamera;
		}
		if (this.m_camera == null)
		{
			return;
		}
		if (!bForce && this.m_cachedPos.Equals(base.transform.position) && this.m_cachedRot.Equals(base.transform.rotation) && this.m_cachedScale.Equals(base.transform.lossyScale))
		{
			return;
		}
		this.m_cachedScale = base.transform.lossyScale;
		this.m_cachedRot = base.transform.rotation;
		this.m_cachedPos = base.transform.position;
		Vector3 lossyScale = base.transform.lossyScale;
		this.m_points[0] = this.m_cachedPos - base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * lossyScale.x) + base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * lossyScale.y);
		this.m_points[1] = this.m_cachedPos - base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * lossyScale.x) - base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * lossyScale.y);
		this.m_points[2] = this.m_cachedPos + base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * lossyScale.x) - base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * lossyScale.y);
		this.m_points[3] = this.m_cachedPos + base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * lossyScale.x) + base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * lossyScale.y);
		// Seeds the maxima very low and the minima very high, so the first projected corner sets
		// all four bounds.
		this.m_cachedRect.xMax = -1E+07f;
		this.m_cachedRect.xMin = 1E+07f;
		this.m_cachedRect.yMax = -1E+07f;
		this.m_cachedRect.yMin = 1E+07f;
		for (int i = 0; i < 4; i++)
		{
			// Only x and y of the projected point go into the rect; the depth in z is ignored.
			Vector3 vector = this.m_camera.WorldToScreenPoint(this.m_points[i]);
			this.m_cachedRect.xMax = Mathf.Max(this.m_cachedRect.xMax, vector.x);
			this.m_cachedRect.xMin = Mathf.Min(this.m_cachedRect.xMin, vector.x);
			this.m_cachedRect.yMax = Mathf.Max(this.m_cachedRect.yMax, vector.y);
			this.m_cachedRect.yMin = Mathf.Min(this.m_cachedRect.yMin, vector.y);
		}
	}

	public bool IsUIPointInBlocker(Vector3 inputPos)
	{
		this.CalcPoints(false);
		// Rect.Contains compares only the x and y of inputPos.
		return this.m_cachedRect.Contains(inputPos);
	}

	private void OnDrawGizmos()
	{
		// Draws only for the scene view camera or this blocker's own camera.
		if (Camera.current != this.m_camera && Camera.current.gameObject.name != "SceneCamera")
		{
			return;
		}
		Vector3[] array = new Vector3[4];
		Vector3 position = base.transform.position;
		array[0] = position - base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * base.transform.lossyScale.x) + base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * base.transform.lossyScale.y);
		array[1] = position - base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * base.transform.lossyScale.x) - base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * base.transform.lossyScale.y);
		array[2] = position + base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * base.transform.lossyScale.x) - base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * base.transform.lossyScale.y);
		array[3] = position + base.transform.TransformDirection(Vector3.right * this.m_blockingArea.x * 0.5f * base.transform.lossyScale.x) + base.transform.TransformDirection(Vector3.up * this.m_blockingArea.y * 0.5f * base.transform.lossyScale.y);
		Gizmos.color = new Color(1f, 0f, 0f, 1f);
		for (int i = 0; i < 4; i++)
		{
			// (i + 1) % 4 closes the outline from corner 3 back to corner 0.
			Gizmos.DrawLine(array[i], array[(i + 1) % 4]);
		}
	}
}

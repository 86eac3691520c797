/*
 * Hides the renderer at start, then runs the base collider setup.
 */
using UnityEngine;

public class UIMapContinentSelect : UIMapSelectBase
{
	public override void Start ()
	{
		renderer.enabled = false;
		
		base.Start();
	}
}

/*
 * Picks a random override VIP while active and clears it on deactivation.
 */
using UnityEngine;

public class MPAttackDef_Focus : MPAttackDef
{
	public override void Deactivate()
	{
		base.Deactivate();
		LevelSetup.theLevel.m_overrideInfectedTarget = null;
	}

	public override void Activate()
	{
		base.Activate();
		LevelSetup.theLevel.SetRandomOverrideVIP();
	}
}

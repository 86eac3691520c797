/// <summary>
/// Forces the level's rage flag on while active, setting it before base activation runs.
/// </summary>
public class MPAttackDef_Rage : MPAttackDef
{
	public override void Deactivate()
	{
		base.Deactivate();
		LevelSetup.theLevel.m_bForceRage = false;
	}

	public override void Activate()
	{
		LevelSetup.theLevel.m_bForceRage = true;
		base.Activate();
	}
}

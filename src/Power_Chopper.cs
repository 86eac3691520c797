/*
 * Launches the helipad's helicopter with this power's deployment time, and is not offered while a
 * helicopter is already active. Each launch adds one to GetToDaChoppa. Execute returns false,
 * where the proxy-based powers return true.
 */
using UnityEngine;

public class Power_Chopper : Power_Base
{
	public float m_heliDeploymentTime = 15;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override bool OfferPower{
		get{
			if(HeliPad.Instance.IsHeliActive)
				return false;
			else
				return base.OfferPower;
		}
	}

	public override bool Execute()
	{
		base.Execute();
		
		if(HeliPad.Instance != null && !HeliPad.Instance.IsHeliActive){
			HeliPad.Instance.m_heliDeploymentTime = m_heliDeploymentTime;
			HeliPad.Instance.Launch();
			
            GoalsManager.GetToDaChoppa.Add(1);
		}
		
		return false;
	}
}

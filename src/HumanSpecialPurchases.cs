/*
 * Force-unlocks groups of catalogue entries: attackers (units that are not HumanBlockade),
 * vehicles (HumanBlockade units) or every MP attack, skipping entries flagged
 * IsSpecialPurchaseHack or bWhaleItem. Unlocking attackers also adds one to two goal counters. The
 * other two methods instead set a player-data value under "extra", keyed by this GameObject's
 * name, to zero.
 */
using UnityEngine;

public class HumanSpecialPurchases : MonoBehaviour
{
	private void UnlockAllAttackers()
	{
		foreach( InfectedObjectCatalogue.UnitInfo unitInfo in SingletonResource<InfectedObjectCatalogue>.Instance.m_units )
		{
			if( !( unitInfo.unit is HumanBlockade ) && !unitInfo.IsSpecialPurchaseHack && !unitInfo.bWhaleItem )
				unitInfo.ForceUnlock();
		}

		GoalsManager.Headshot.Add( 1 );
		GoalsManager.WillSurvive.Add( 1 );
	}

	private void UnlockAllVehicles()
	{
		foreach( InfectedObjectCatalogue.UnitInfo unitInfo in SingletonResource<InfectedObjectCatalogue>.Instance.m_units )
		{
			if( unitInfo.unit is HumanBlockade && !unitInfo.IsSpecialPurchaseHack && !unitInfo.bWhaleItem )
				unitInfo.ForceUnlock();
		}
		
		PlayerUser.Instance.PlayerData[ "extra" ][ "_btUnit_" + name ].SetValue( 0 );
	}

	private void UnlockAllMPAttacks()
	{
		foreach( InfectedObjectCatalogue.MPAttackInfo mpAttackInfo in SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks )
		{
			if( !mpAttackInfo.IsSpecialPurchaseHack && !mpAttackInfo.bWhaleItem )
				mpAttackInfo.ForceUnlock();
		}

		PlayerUser.Instance.PlayerData[ "extra" ][ "_btUnit_" + name ].SetValue( 0 );
	}
}

/*
 * Singleton that relays multiplayer attacks. SendAttack logs an analytics event and sends the
 * attack type to a player through the local NetPlayer. HandleAttack finds the catalogue attack
 * with a matching ID, notifies the HUD and activates it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MPAttacks : MonoBehaviour
{
	public static MPAttacks inst
	{
		get;
		private set;
	}
	
	[HideInInspector]
	public NetPlayer m_pNetPlayer;
	
	void Start()
	{
		inst = this;
		m_pNetPlayer = NetPlayer.LocalPlayer;
	}
	
	public void SendAttack(int t, int playerNum)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("type", t.ToString());
		Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MP_attack", dict, false);
		m_pNetPlayer.AttackPlayerSend(t, playerNum);
	}
	
	public void HandleAttack(int t, NetPlayer.PlayerRec player)
	{
		foreach(InfectedObjectCatalogue.MPAttackInfo attackInfo in SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks)
		{
			// Only the first matching attack runs, and an unknown ID does nothing.
			if(attackInfo.attack.m_attackID == t){
				HUDManager.Hud.MPAttacked(attackInfo.attack, player.name);
				attackInfo.attack.Activate();
				break;
			}
		}
	}
	
}

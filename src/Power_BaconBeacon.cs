/*
 * A lure beacon. After the player commits its proxy, every object tagged "Emitter" gets the proxy
 * as its creep target. After m_beaconTime seconds the proxy and the power are destroyed. The
 * emitters' targets are not reset here.
 */
using UnityEngine;

public class Power_BaconBeacon : Power_Base
{
	public float	m_beaconTime;
	private float	m_timer;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override bool Execute()
	{
		CreateProxy();
		
		base.Execute();
		
		return true;
	}

	void Update()
	{
		if(m_bProxyCommited)
		{
			// The timer only runs after the commit, so time spent placing the beacon does not
			// count.
			m_timer += Time.deltaTime;
			if(m_timer >= m_beaconTime)
			{
				Destroy( m_proxy.gameObject );
				Destroy( gameObject );
			}
		}
	}

	public override void ProxyCommitted(GameObject go)
	{
		base.ProxyCommitted(go);

        // Find all emitters and make them target this beacon

        GameObject[] emitters = GameObject.FindGameObjectsWithTag("Emitter");
        foreach (GameObject e in emitters)
        {
            EmitCreeps emitter = e.GetComponent<EmitCreeps>();
            emitter.CurrTarget = m_proxy.gameObject;
        }
	}
}

/*
 * A placed artillery strike. Execute creates the placement proxy. When the player commits it,
 * ProxyCommitted draws a line from the level's top centre to the target and flies a shell along a
 * four-point iTween path over m_bombardmentDelay seconds. When the tween ends, OnArcComplete
 * explodes at the proxy with m_damage and m_radius. It then destroys the shell, the proxy and the
 * power itself.
 */
using UnityEngine;

public class Power_Artillery : Power_Base
{
	public float m_bombardmentDelay;
	public GameObject m_explosionFX;
	public GameObject m_shellFX;
	public float m_damage;
	public float m_radius;
	public float m_launchDistFromCenter = 30;

	private float	m_timer;

	private LineRenderer m_line;

	Vector3 m_lineStart;
	private GameObject	m_shellObj;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_explosionFX = null;
		m_shellFX = null;
		m_shellObj = null;
	}
	
	public override bool Execute()
	{
		CreateProxy();
		
		base.Execute();
		
		return true;
	}

	void OnArcComplete()
	{
		ExplosionHelper.CreateExplosion( m_proxy.transform.position, m_damage, m_radius, m_proxy, m_explosionFX );
		
		Destroy( m_shellObj );
		Destroy( m_proxy.gameObject );	
		Destroy( gameObject );
	}

	public override void ProxyCommitted(GameObject go)
	{
		base.ProxyCommitted( go );
		
		m_line = GetComponent<LineRenderer>();
		
		m_lineStart = LevelSetup.theLevel.LevelTopCenter;
		m_line.enabled = true;
		m_line.SetPosition(0, m_lineStart);
		m_line.SetPosition(1, m_proxy.transform.position );

		Vector3 lineStart = m_lineStart;
		// Random.Range(1, 1) returns 1, so c1 normalises to about (0.707, 0, 0.707). With a launch
		// distance of 30, the shell starts about 21.2 along both x and z from the top centre.
		Vector3 c1 = new Vector3( Random.Range(1.0f, 1.0f), 0, Random.Range(1.0f, 1.0f) );
		c1.Normalize();

		lineStart += c1 * m_launchDistFromCenter;

		m_shellObj = Instantiate( m_shellFX, lineStart, Quaternion.identity ) as GameObject;

		// Both middle points sit 30% of the way to the target horizontally. Their heights are 85%
		// and then 50% of the launch height above the target: a launch y of 40 and a target y of 0
		// give 34 and 20.
		Vector3[] arcList = new Vector3[4];
		arcList[0] = lineStart;
		arcList[1] = Vector3.Lerp( lineStart, m_proxy.transform.position, 0.3f );
		arcList[1].y = Mathf.Lerp( m_proxy.transform.position.y, lineStart.y, 0.85f );
		arcList[2] = Vector3.Lerp( lineStart, m_proxy.transform.position, 0.3f );
		arcList[2].y = Mathf.Lerp( m_proxy.transform.position.y, lineStart.y, 0.5f );
		arcList[3] = m_proxy.transform.position;
		
		// "oncompletetarget" makes iTween call OnArcComplete on this power rather than on the
		// shell.
		iTween.MoveTo(m_shellObj, iTween.Hash("position",  m_proxy.transform.position, "time", m_bombardmentDelay, "orienttopath", true, 
			"path", arcList, "easeType", iTween.EaseType.easeOutCubic,
									"oncomplete","OnArcComplete", "oncompletetarget", gameObject ));
	}
	
}

/*
 * Execute picks random Infected-tagged objects, with repeats allowed and at most min(m_numFires,
 * count), and clones this whole GameObject at a random point on each one's creep path, or at the
 * creep itself when it has no path. Each clone then runs on its own: Start lights its
 * FireComponent, and Update stops it after m_burnTime seconds.
 */
using UnityEngine;

public class Power_ScorchedEarth : Power_Base
{
	public float m_burnTime;
	public int m_numFires;
	
	private FireComponent m_fire;
	private float m_timer = 0.0f;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_fire = null;
	}
	
	public override bool Execute()
	{
		base.Execute();
		
		// pick random infected creep to actually position ourselves at
		GameObject[] infected = GameObject.FindGameObjectsWithTag("Infected");
		
		// create some fires, not to exceed # of creep
		for(int i=0; i<m_numFires && i<infected.Length; i++)
		{
			// select random creep
			int randIdx = Random.Range(0, infected.Length);
			while(infected[randIdx] == null)
				randIdx = Random.Range(0, infected.Length);
			
			// spawn fire somewhere along its path
			Vector3 pos = infected[randIdx].transform.position;
			NavFollower follower = infected[randIdx].GetComponent<NavFollower>();
			if(follower != null && follower.m_creepPath != null)
			{
				pos = follower.m_creepPath.GetRandomPosAlongPath(pos);
			}			
			
			// spawn
			Instantiate(gameObject, pos, Quaternion.identity);
		}
		
		return false;
	}
	
	
	// Use this for initialization
	public void Start ()
	{
		// get reference to fire component
		m_fire = GetComponent<FireComponent>();
		
		// start the fire
		m_fire.StartFire();
	}
	
	void Update()
	{
		// turn off after time
		m_timer += Time.deltaTime;
		// Once the comparison passes, disabling the component stops Update, so StopFire is called
		// only once and the fire object itself stays in the scene.
		if(m_timer > m_burnTime)
		{
			m_fire.StopFire();
			
			// deactivate component
			this.enabled = false;
		}
	}
}

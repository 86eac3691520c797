/*
 * Shared relay, found by name, that passes a count picked in the number panel to the timeline
 * button last clicked.
 */
using UnityEngine;

public class zombieSelectedManager : MonoBehaviour {

	public string zombieCountSelected;
	public GameObject lastSelectedTimelineZombie;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// lastSelectedTimelineZombie must already be set by ChallengeButtonTimelineSpawn.OnClick and
	/// must have that component.
	/// </summary>
	public void RefreshZombieCount(string val){
		lastSelectedTimelineZombie.GetComponent<ChallengeButtonTimelineSpawn>().UpdateCount(val);
		
	}
}

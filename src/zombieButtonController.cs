/*
 * A button inside a timeline slot that opens the zombie number panel. It opens the panel only when
 * its parent slot already holds a zombie.
 */
using UnityEngine;

public class zombieButtonController : MonoBehaviour {

	public zombieSelectedManager zombManage;
	public timelineDropTarget parentTarget;
	
	public UIPanelManager popupPanelmanager;
	
	// Use this for initialization
	void Start () {
	
		
	
	}
	
	
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// The parent must carry a timelineDropTarget. Both managers are looked up by object name each
	/// time the button is pressed.
	/// </summary>
	public void ZombieButtonPressed(){
		parentTarget=transform.parent.gameObject.GetComponent<timelineDropTarget>();
		if(parentTarget.alreadyContainsZombie){
			zombManage=GameObject.Find("zombieSelectedManager").GetComponent<zombieSelectedManager>();
			popupPanelmanager=GameObject.Find("popupPanelManager").GetComponent<UIPanelManager>();
			popupPanelmanager.BringIn("zombieNumberPanel");
		}
	}
}

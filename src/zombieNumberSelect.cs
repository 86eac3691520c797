/*
 * A count button inside the number panel. The text of its parent label is the chosen number, and
 * passOnNumber sends it through the shared manager to the last clicked timeline button.
 */
using UnityEngine;

public class zombieNumberSelect : MonoBehaviour {
	
	[HideInInspector]
	public string numberSelected;
	SpriteText parentLabel;
	public GameObject zombieSelectedManager;
	// Use this for initialization
	void Start () {
		zombieSelectedManager=GameObject.Find("zombieSelectedManager");
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void passOnNumber(){
		parentLabel=transform.parent.gameObject.GetComponent<SpriteText>();
		numberSelected=parentLabel.Text;
		
		zombieSelectedManager.GetComponent<zombieSelectedManager>().RefreshZombieCount(numberSelected);
	}
}

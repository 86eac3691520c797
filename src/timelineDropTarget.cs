/*
 * A timeline slot that accepts a dragged zombie group. On a drop, it replaces any icon it already
 * holds with a copy of the dragged object's zombieIcon child. It then registers the copy with the
 * parent list container, resets the count label to "1" and marks itself occupied. The scene must
 * contain objects named "zombieSelectedManager" and "scrollingTimeline".
 */
using UnityEngine;

public class timelineDropTarget : MonoBehaviour {

	public SpriteText targetNumber;
	public GameObject newIconObj;
	public UIListItemContainer scrollingTimelineBG;
	public UIScrollList scrollingTimeline;
	
	public bool alreadyContainsZombie;
	
	public zombieSelectedManager zombieManager;
	
	// Use this for initialization
	void Start () {
		zombieManager=GameObject.Find("zombieSelectedManager").GetComponent<zombieSelectedManager>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnEZDragDrop(EZDragDropParams parms) {
		if (parms.evt == EZDragDropEvent.DROP) {
			
			scrollingTimelineBG=transform.parent.GetComponent<UIListItemContainer>();
			scrollingTimeline=GameObject.Find("scrollingTimeline").GetComponent<UIScrollList>();
			
			// Unity names instantiated copies with a "(Clone)" suffix, so this finds the icon
			// copied in by an earlier drop.
			if(alreadyContainsZombie){
				GameObject toBeRemoved=transform.Find("zombieIcon(Clone)").gameObject;
				scrollingTimelineBG.RemoveChild(toBeRemoved);
				Destroy(toBeRemoved);
			}
			
			GameObject zombieDragging = parms.dragObj.gameObject; 
			
			newIconObj = zombieDragging.transform.Find("zombieIcon").gameObject;
			
			GameObject toBeAdded = Instantiate(newIconObj,transform.position,transform.rotation) as GameObject;
			toBeAdded.transform.parent=transform;
			scrollingTimelineBG.AddChild( toBeAdded );
			
			targetNumber.Text="1";
			
			// Scrolls to the position the list already has, so it is re-applied without moving the
			// view.
			float oldScrollPos=scrollingTimeline.ScrollPosition;
			scrollingTimeline.ScrollListTo(oldScrollPos);
			
			alreadyContainsZombie=true;

		}
	}
	
	/// <summary>
	/// Copies the count string held by the shared manager onto this slot's label.
	/// </summary>
	public void ReloadZombieCount(){
		targetNumber.Text=zombieManager.zombieCountSelected;
	}
}

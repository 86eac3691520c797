/*
 * Handles picking a blocking vehicle from the blocker panel. Each Spawn method closes the panel
 * and runs BlockerSelected, which lights the highlight icon and its HL1 child and blinks a "Place
 * Unit" prompt. DeSelectBlocker turns the highlight off and clears the prompt.
 */
using UnityEngine;
using System.Collections;

public class blockerSelectedController : MonoBehaviour {

	public UIPanelManager blockerPanelManager;
	public GameObject blockerHighlightIcon;
	public SpriteText placeUnitText;
	
	// Use this for initialization
	void Start () {
	
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// The six Spawn methods are identical apart from their names, so every vehicle button produces
	/// the same dismiss-and-highlight result.
	/// </summary>
	public void SpawnBus(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	public void SpawnTaxi(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	public void SpawnLimo(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	public void SpawnSportsCar(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	public void SpawnOilTanker(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	public void SpawnSwatTruck(){
		blockerPanelManager.Dismiss();
		BlockerSelected();
	}
	
	/// <summary>
	/// Expects blockerHighlightIcon to have a child named HL1; Find returns null without it, and
	/// the renderer access then fails.
	/// </summary>
	public void BlockerSelected(){
		blockerHighlightIcon.renderer.enabled=true;
		blockerHighlightIcon.transform.Find("HL1").gameObject.renderer.enabled=true;
		StopCoroutine("BlinkPlaceText");
		StartCoroutine("BlinkPlaceText");
	}
	
	public void DeSelectBlocker(){
		blockerHighlightIcon.renderer.enabled=false;
		blockerHighlightIcon.transform.Find("HL1").gameObject.renderer.enabled=false;
		StopCoroutine("BlinkPlaceText");
		placeUnitText.Text="";
	}
	
	/// <summary>
	/// Alternates between the prompt and blank every 0.2 seconds: four showings and three blanks.
	/// It ends with "Place Unit" left on screen after 1.2 seconds.
	/// </summary>
	public IEnumerator BlinkPlaceText(){
		placeUnitText.Text="Place Unit";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="Place Unit";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="Place Unit";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="";
		yield return new WaitForSeconds(0.2f);
		placeUnitText.Text="Place Unit";
		
	}
}

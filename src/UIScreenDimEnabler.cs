/*
 * Shares one dimmer among panels by counting them. Each panel enable activates the dimmer if
 * needed, increments numOn and dims. On disable, it fades out only when numOn is at most 1, and it
 * decrements only once some DimOn has set m_gameStarted.
 */
using UnityEngine;

public class UIScreenDimEnabler : MonoBehaviour
{
	//-----------
	//  Members
	//-----------
	public UIScreenDim screenDimmer;

	//--------------------
	//  MonoBehaviour API
	//--------------------
	void Start()
	{
	}

	void Update()
	{
	}
	
	
	public void OnPanelEnable()
	{

		if(screenDimmer != null) {
			if(!screenDimmer.gameObject.active) {
				screenDimmer.gameObject.active = true;
			}
			
			screenDimmer.numOn++;
			screenDimmer.DimOn();
		}
	}
	
	
	public void OnDisable()
	{
		if(screenDimmer != null) {
			if(screenDimmer.numOn <= 1 && screenDimmer.m_gameStarted) {
				screenDimmer.DimOff();
			}

			if(screenDimmer.m_gameStarted) {
				screenDimmer.numOn--;
			}
		}
	}
}

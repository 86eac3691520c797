/*
 * Fades this renderer's material color toward m_endColor (DimOn) or m_startColor (DimOff) over
 * m_dimSpeed seconds of real time, then deactivates the object after a fade-off. Coroutines are
 * started by name so StopCoroutine can cancel them. numOn and m_gameStarted are counters that
 * UIScreenDimEnabler reads and updates.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;

public class UIScreenDim : MonoBehaviour {
	
	//-----------
	//  Members
	//-----------
	public Material m_greyDimMat;
	public float m_dimSpeed;
	public Color m_endColor;
	public Color m_startColor;


	//--------------------
	//  MonoBehaviour API
	//--------------------
	void Start()
	{
		
	}

	void Update()
	{
	}
	
		
	public void DimOn() {
        if(!m_gameStarted) {
            m_gameStarted = true;
        }

		// Stops a running fade-off, so it cannot deactivate the object while the dim is coming on.
		StopCoroutine("LerpMatAlphaOff");
		StartCoroutine("LerpMatAlphaOn");
	}


	public void DimOff() {
		// Coroutines cannot run on an inactive object, so an already hidden dimmer is left alone.
		if(gameObject.active) {
			StopCoroutine("LerpMatAlphaOff");
			StartCoroutine("LerpMatAlphaOff");
		}
	}

	public IEnumerator LerpMatAlphaOn() {

        float realtime = JALVANEXTime.realtimeSinceStartup;

		Debug.Log("turning dimmer on");

		// set it to visible
		float t = 0;
		float rate = 1.0f / m_dimSpeed;
		while( t < 1.0f ) {
            t = (JALVANEXTime.realtimeSinceStartup - realtime) * rate;
			// Lerps from the current color each frame while t rises to 1, so the fade eases out
			// and reaches the target once t reaches 1. For example, m_dimSpeed 0.5 gives rate 2,
			// finishing after 0.5 s.
			renderer.material.color = Color.Lerp( renderer.material.color, m_endColor, t );
			yield return null;
		}
	}
	
	
	public IEnumerator LerpMatAlphaOff() {

        float realtime = JALVANEXTime.realtimeSinceStartup;

		Debug.Log("turning dimmer off");

		// fade to complete transparency
		float t = 0;
		float rate = 1.0f / m_dimSpeed;
		while( t < 1.0f ) {
            t = (JALVANEXTime.realtimeSinceStartup - realtime) * rate;
			renderer.material.color = Color.Lerp( renderer.material.color, m_startColor, t );
			yield return null;
		}
		
		// hide object
		if( t >= 1.0f ) {
			gameObject.active = false;
		}
		
	
	}

	public int numOn = 0;
	public bool m_gameStarted = false;
}

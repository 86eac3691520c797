/*
 * Spawns its helicopter above the pad and keeps it disabled until Launch. AttackHeli calls
 * HeliReturned to disable it again. Instance points to the most recently started pad.
 */
using UnityEngine;

public class HeliPad : MonoBehaviour {
	public GameObject m_heliPrefab;
	public float m_defaultLandingY;
	[HideInInspector] public float m_heliDeploymentTime;
	
	private AttackHeli m_heli;
	
	public bool IsHeliActive {get; private set;}
	public static HeliPad Instance {get; private set;}
	
	// Use this for initialization
	void Start () {
		gameObject.tag = "Building";
		Vector3 heliStartingPos = transform.position;
		heliStartingPos.y += m_defaultLandingY;
		GameObject heliGo = Instantiate(m_heliPrefab, heliStartingPos,
											   	transform.rotation) as GameObject;
		m_heli = heliGo.GetComponent<AttackHeli>();
		m_heli.SetHelipad(this);
		// A disabled AttackHeli gets no Start or Update, so its counting and target choice wait
		// until the first Launch.
		m_heli.enabled = false;
		Instance = this;
	}
	
	public void OnDestroy() {
		m_heliPrefab = null;
	}	
	
	public void Launch() {
		m_heli.enabled = true;
		IsHeliActive = true;
	}
	
	public void HeliReturned() {
		m_heli.enabled = false;
		IsHeliActive = false;
	}
}

/*
 * Data holder naming a zombie type and the texture shown for it.
 */
using UnityEngine;

public class zombieIcon : MonoBehaviour {

	public string zombieType;
	public Texture2D hudIcon;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

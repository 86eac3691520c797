using UnityEngine;


public class LoadScreen : MonoBehaviour
{
	// the next level to load
	public string	m_nextLevel;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}

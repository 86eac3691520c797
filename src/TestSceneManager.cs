using UnityEngine;

public class TestSceneManager : MonoBehaviour 
{
	//---------------------------------------------------------------
	public PlayHavenNotifierView mNotifierView;
	//---------------------------------------------------------------
}

using UnityEngine;
using LitJson;

public class PlayHavenNotifierView : MonoBehaviour 
{
	//-------------------------------------------------------------
	public const string kStoreDataKey = "PHNotify";
	//-------------------------------------------------------------
	SpriteText 	m_countText;
	protected JsonData mResponseData;
	
	public string Placement = "more_games";
	string lastValue = "UNSET";
}

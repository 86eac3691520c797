// Stands in for the banner-ad plug-in's control: no banner is placed, so no ad control is active and nothing is shown.
using UnityEngine;

public class CAdControl : MonoBehaviour
{
	public static CAdControl ActiveAdControl { get; private set; }

	public void ShowAd()
	{
		UnityEngine.Debug.Log("Banner ad: nothing to show");
	}

	public void HideAd()
	{
	}
}

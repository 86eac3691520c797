using UnityEngine;

// Opens the Tapjoy offer wall from the currency panel and the "more games" buttons.
public class TapjoyOfferwallMgr : MonoBehaviour
{
	public void OnOpenOfferWall()
	{
		Debug.Log("TapjoyOfferwallMgr:OnOpenOfferWall");
		JALVANEXTapjoy.Instance.ShowOffers();
	}
}

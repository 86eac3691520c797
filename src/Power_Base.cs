/*
 * Abstract base for purchasable powers. A power is offered after a random roll against
 * m_likelihood and only when every trigger is in range. The level check uses the special objects,
 * and free uses are tracked by a counter in player data. Subclasses either execute at once, which
 * counts as an instabuy, or call CreateProxy to clone themselves under a placement proxy handed to
 * HumanPlacement. ProxyCommitted then records the purchase and tells the HUD.
 */
using UnityEngine;

public abstract class Power_Base : MonoBehaviour
{
	public int m_zcost;
	public int m_specialCost;
	public AudioClip[] m_placementSounds;
	public LocalizedString m_title;
	public LocalizedString m_desc;
	public LocalizedString m_select;
	public LocalizedString m_placeDesc;
	public int iconID;
	
	
	public Trigger[] m_triggers;
	
	public ObjectDef[] m_specialObjects;
	public SpecialObjectType m_specialObjectsType = SpecialObjectType.SpecialObjectsRequired;
	
	// Power Offering data
	public float m_offerTime = 10.0f;
	public int m_offersPerLevel = 3;
	public float m_likelihood = 0.5f;		// from 0->1 what is the chance that we're offered this when triggers pass
	
	protected Power_PlacementProxy m_proxy;
	
	public bool m_bProxyCommited;

	public virtual void OnDestroy(){
		m_placementSounds = null;
		m_triggers = null;
		foreach(ObjectDef def in m_specialObjects){
			def.objectType = null;
		}
		m_specialObjects=null;
		m_proxy = null;
	}
	
	
	public virtual bool OfferPower
	{
		get {
			// The roll comes first, so with m_likelihood 0.5 about half the checks return false
			// before any trigger is tested.
			if (Random.Range(0f, 1f) < m_likelihood){
				// check each of the offer triggers.. to see if we should go for the offer
				LevelSetup theLevel = LevelSetup.theLevel;
				foreach(Trigger trigger in m_triggers)
				{
					switch(trigger.m_type)
					{
					case TriggerType.TIME_LEFT:
						// The TIME_LEFT bounds are fractions of m_timeToSurvive; with 120 and a
						// range of 0.25 to 0.5, the timer must lie between 30 and 60.
						if(theLevel.m_LevelTimer < theLevel.m_timeToSurvive * trigger.min || theLevel.m_LevelTimer > theLevel.m_timeToSurvive * trigger.max)
							return false;
						break;
					case TriggerType.RAGE_MODE:
						if(theLevel.Capped == false)
							return false;
						break;
					case TriggerType.UPGRADED_PERCENT:
						if(theLevel.m_TotalHumans <= 0)
							return false;
						float currentRatio = (float)theLevel.m_TotalHumansUpgraded / theLevel.m_TotalHumans;
						if(currentRatio > trigger.max || currentRatio < trigger.min)
							return false;
						break;
					case TriggerType.ZOMBIE_COUNT:
						if(theLevel.m_TotalInfected > trigger.max || theLevel.m_TotalInfected < trigger.min)
							return false;
						break;
					case TriggerType.HUMAN_COUNT:
						if(theLevel.m_TotalHumans > trigger.max || theLevel.m_TotalHumans < trigger.min)
							return false;
						break;
					case TriggerType.HEALTH_PERCENT:
						if(theLevel.m_TotalHumans <= 0)
							return false;
						// Health is divided over humans plus remaining VIPs; 150 total health over
						// 2 humans and 1 VIP gives 50.
						float healthRatio = theLevel.m_TotalHumanHealth / (theLevel.m_TotalHumans + theLevel.m_NumRemainingVIPs);
						if(healthRatio > trigger.max || healthRatio < trigger.min)
							return false;
						break;
					// Any trigger type not handled above refuses the offer.
					default:
						return false;
					};
				}
				return true;
			}
			return false;		// not randomly selected
		}
	}
	
	public void ResetFree(){
		PlayerUser.Instance.PlayerData["extra"]["power"+iconID].SetValue(0);
	}
	
	/// <summary>
	/// A power stays free until its counter in player data reaches 3; NoMoreFree raises the counter
	/// by one and ResetFree sets it to 0.
	/// </summary>
	public bool IsFree(){
		if (PlayerUser.Instance.PlayerData["extra"]["power"+iconID].AsInt() >= 3)
			return false;
		return true;
	}
	public void NoMoreFree(){
		int numFree = PlayerUser.Instance.PlayerData["extra"]["power"+iconID].AsInt();
		PlayerUser.Instance.PlayerData["extra"]["power"+iconID].SetValue(numFree+1);
	}

	
	public virtual bool CheckValidForLevel()
	{
		if (m_specialObjects != null){
			// start checking if we actually meet the negative/positive triggers:
			foreach (ObjectDef item in m_specialObjects){
				bool existsOne = false;
				GameObject[] gos = GameObject.FindGameObjectsWithTag(item.tag);
				if (gos!=null && gos.Length > 0){
					foreach (GameObject go in gos){
						MonoBehaviour type = item.objectType;
						Debug.Log("Checking against: " + type.GetType().ToString());
						// The match uses the runtime type of the assigned MonoBehaviour, so
						// objectType must be set on every def.
						if (go.GetComponent(type.GetType())){
							if (m_specialObjectsType == SpecialObjectType.SpecialObjectsMustNotExist)
								return false;
							
							existsOne = true;
						}
					}
				}
				// In Required mode every def needs at least one tagged object with that component.
				// In MustNotExist mode, the first match returns false.
				if (m_specialObjectsType == SpecialObjectType.SpecialObjectsRequired && !existsOne)
					return false;
			}
		}
		
		return true;
	}
	
	public virtual bool Execute()
	{
		// A null proxy means the power was bought without placement, so it is counted and its free
		// counter is advanced here. Placed powers do this in ProxyCommitted instead.
		if (m_proxy == null)
		{
			LevelSetup.theLevel.ExecutedInstabuy();		// instabuys don't fall to the proxy
			NoMoreFree();
		}
		return false;
	}

	protected void InstanceBelowCamera(GameObject prefab)
	{
		// place a few meters below the camera
		Vector3 camPos = Camera.main.transform.position;
		camPos.y = 10.0f;
		
		GameObject.Instantiate(prefab, camPos, Quaternion.identity);
	}
	
	public virtual void ProxyCommitted(GameObject go)
	{
		m_bProxyCommited = true;
		LevelSetup.theLevel.ExecutedInstabuy();
		HUDManager.Hud.NotifyProxyPlacementDone(this);
		NoMoreFree();
	}
	
	public virtual void ProxyDisabled(GameObject go)
	{
		// nothing needed here at base class for now :(
	}
	
	protected void CreateProxy()
	{
		GameObject serverObj = GameObject.Instantiate(gameObject) as GameObject;
		GameObject proxyGo = new GameObject("Power_proxy");
		
		// The proxy starts far off, at 100000 on x and z, until placement moves it.
		proxyGo.transform.position = new Vector3(100000f, 0f, 100000f);
		
		Power_PlacementProxy proxy = proxyGo.AddComponent<Power_PlacementProxy>();
		proxy.m_owner = serverObj.GetComponent<Power_Base>();
		// The clone, not this object, becomes the proxy's owner, and the clone and this instance
		// both reference the same proxy.
		proxy.m_owner.m_proxy = proxy;
		m_proxy = proxy;
		
		serverObj.transform.parent = proxyGo.transform;
		serverObj.transform.localRotation = Quaternion.identity;
		Vector3 serverPos = Vector3.zero;
		serverPos.y = 1.5f;
		serverObj.transform.localPosition = serverPos;
		
		proxy.StoreRenderers();
		SingletonPhotonBehavior<HumanPlacement>.Instance.PlaceOtherUnit(proxy);
	}
	
    public enum TriggerType {
        ZOMBIE_COUNT,
        HUMAN_COUNT,
        TIME_LEFT,
        RAGE_MODE,
		UPGRADED_PERCENT,
		HEALTH_PERCENT,
	};
	
    [System.Serializable]
    public class Trigger {
        public TriggerType m_type;
        public float min, max;
    }

	[System.Serializable]
    public class ObjectDef{
		public string tag;
		public MonoBehaviour objectType;
	}
	
	public enum SpecialObjectType{
		SpecialObjectsRequired,
		SpecialObjectsMustNotExist
	};

}

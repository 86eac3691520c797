/*
 * Drives one VIP button on the HUD. On its first update it looks up the VIP at m_buttonIdx. If
 * there is none, or it has no identity, the whole button object is deactivated. Otherwise the
 * civilian's face sprite is moved onto the button, and the button is shown and enabled with the
 * civilian's level badge. After that, the status icon flashes "attacked" whenever the VIP's health
 * changes. Once the VIP is gone, the icon shows a paused "dead" frame and the script stops
 * updating. Pressing the button zooms the main SkyCam to the VIP.
 */
using UnityEngine;

public class HUDVIPSelector : MonoBehaviour
{
	public int m_buttonIdx;
	public GameObject m_friendFacePrefab;

	HumanVIP m_vip;

	[HideInInspector]
	public bool m_bVIPAcquired = false;

	PackedSprite m_iconStatus;
	float m_lastHealth;
	
	UIButton button = null;

	void Start()
	{
		Transform iconTrans = transform.FindChild( "VIPStatusIcon" );
		if(iconTrans != null)
		{
			m_iconStatus = iconTrans.GetComponent<PackedSprite>();
		}
		
		button = GetComponent<UIButton>();
	}
	
	public void ButtonPressed()
	{
		Debug.Log("Selected vip " + m_buttonIdx);
		if(m_vip != null)
		{
			SkyCam cam = Camera.main.GetComponent<SkyCam>();
			cam.ZoomToPosition(m_vip.transform.position);
		}
	}
	
	void Update()
	{
		if(!m_bVIPAcquired)
		{
			m_vip = LevelSetup.theLevel.GetVIP(m_buttonIdx);
			if(m_vip != null && m_vip.m_civilianID != null)
			{
                // The identity's own sprite is reparented and resized to the button, not copied.
                // It sits 0.1 along local z from the button.
                SpriteRoot face = m_vip.m_civilianID.m_IconSprite;
                face.width = button.width;
                face.height = button.height;
                Transform t = face.transform;
				t.parent = transform;
				t.localRotation = Quaternion.identity;
				t.localPosition = new Vector3(0, 0, .1f);
				
				button.Hide( false );
				m_bVIPAcquired = true;
				m_lastHealth = m_vip.m_currHealth;
				button.controlIsEnabled = true;
				
				int level = m_vip.m_civilianID.m_saveData.m_level;
				// Level 0 shows no badge. Level n plays frame n-1 of "levels", so level 1 uses
				// frame 0.
				if(level > 0)
				{
					GameObject levelSprite = transform.FindChild("vipLevelSprite").gameObject;
					levelSprite.renderer.enabled = true;
					levelSprite.GetComponent<PackedSprite>().PlayAnim("levels", level - 1);
				}
			}
			else
			{
				gameObject.SetActiveRecursively(false);
			}
		}
		
		if(m_bVIPAcquired && m_iconStatus != null)
		{
			// A destroyed VIP compares equal to null in Unity, which is how its death is detected
			// here.
			if(m_vip == null)
			{
				m_iconStatus.gameObject.active = true;
				m_iconStatus.Hide( false );
				m_iconStatus.DoAnim("dead");
				m_iconStatus.PauseAnim();
				enabled = false;
				button.controlIsEnabled = false;
				
			}
			else if(m_vip.m_currHealth != m_lastHealth)
			{
				m_iconStatus.Hide( false );
				m_iconStatus.DoAnim( "attacked" );
				m_lastHealth = m_vip.m_currHealth;
			}
			else if(!m_iconStatus.IsHidden())
			{
				m_iconStatus.Hide( true );
			}
			
		}
	}
}
